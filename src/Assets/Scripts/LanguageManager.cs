/*
 * Switches the UI language. SetLanguage rewrites the listed texts from index-matched string arrays
 * and passes the choice to every Language component. SetText picks one of two strings based on the
 * saved setting.
 */
using UnityEngine;
using TMPro;
using static AccountManager;

public class LanguageManager : MonoBehaviour
{
	public TextMeshProUGUI[] texts;
	public string[] deutsch, english;

	public void SetLanguage (Languages language)
	{
		if (language == Languages.deutsch)
		{
			for (int i = 0; i < texts.Length; i++)
			{
				// deutsch and english must be at least as long as texts; null entries in texts are
				// skipped.
				if (texts[i] != null) texts[i].text = deutsch[i].Replace("/n", "\n");
			}
		} else if (language == Languages.english)
		{
			for (int i = 0; i < texts.Length; i++)
			{
				if (texts[i] != null) texts[i].text = english[i].Replace("/n", "\n");
			}
		}

		foreach (Language x in Resources.FindObjectsOfTypeAll<Language>())
		{
			x.SetLanguage(language);
		}
		CalendarManager.lastRefresh = System.DateTime.Now.AddMinutes(-5);
		CalculationManager.currentCalculationType = CalculationManager.CalculationTypes.None;
	}

	public static string SetText (string deutsch, string english)
	{
		if (settings.userdata.language == Languages.english) return english;
		if (settings.userdata.language == Languages.deutsch) return deutsch;
		// Any language other than deutsch or english falls back to English.
		return english;
	}
}
