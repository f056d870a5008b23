/*
 * Writes the German or English string to this object's TextMeshProUGUI for the given language and
 * turns each literal "/n" into a newline; any other language value changes nothing.
 */
using UnityEngine;
using TMPro;

public class Language : MonoBehaviour
{
    public string deutsch;
    public string englisch;

    public void SetLanguage(AccountManager.Languages lan)
    {
        if (lan == AccountManager.Languages.deutsch)
        {
            gameObject.GetComponent<TextMeshProUGUI>().text = deutsch.Replace("/n", "\n");
        }
        else if (lan == AccountManager.Languages.english)
        {
            gameObject.GetComponent<TextMeshProUGUI>().text = englisch.Replace("/n", "\n");
        }
    }
}
