/*
 * Passes this object's TextMeshProUGUI colour through AppearanceManager.InvertColor, and does
 * nothing when no such component exists.
 */
using UnityEngine;
using TMPro;

public class Appearance_Text : MonoBehaviour
{
	public void ChangeColor()
	{
		TextMeshProUGUI t = gameObject.GetComponent<TextMeshProUGUI>();
		if (t == null) return;
		t.color = AppearanceManager.InvertColor(t.color);
	}

}
