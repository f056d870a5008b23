/*
 * Passes this Toggle's colour block through AppearanceManager.InverseColorBlock, then passes the
 * colour of every Image in its hierarchy that is named exactly "Checkmark" through InvertColor.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Appearance_Toggle : MonoBehaviour
{
    public void ChangeColor()
    {
        Toggle t = gameObject.GetComponent<Toggle>();
        t.colors = AppearanceManager.InverseColorBlock(t.colors);
        
        foreach(Image i in t.GetComponentsInChildren<Image>())
        {
            if (i.name == "Checkmark")
            {
                i.color = AppearanceManager.InvertColor(i.color);
            }
        }

    }
}
