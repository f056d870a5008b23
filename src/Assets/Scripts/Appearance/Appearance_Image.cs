/*
 * Replaces this object's Image colour with AppearanceManager.InvertColor of it, passing the
 * inspector-set difference.
 */
using UnityEngine;
using UnityEngine.UI;

public class Appearance_Image : MonoBehaviour
{
	public float difference = 1;

	public void ChangeColor()
	{
		Image i = gameObject.GetComponent<Image>();
		i.color = AppearanceManager.InvertColor(i.color, difference);
	}
}
