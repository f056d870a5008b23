/*
 * Switches the app between light and dark looks. SetAppearance asks every Appearance component to
 * recolour, then records settings.userdata.appearance as the selected mode. SetSprite and SetColor
 * pick the light or dark value from that same setting, and the inversion helpers flip colours
 * channel by channel.
 */
using UnityEngine;
using UnityEngine.UI;
using static AccountManager;

public class AppearanceManager : MonoBehaviour
{
	//the scene is made in light mode
	public static AppearanceMode selectedAppearanceMode = AppearanceMode.light;

	public void SetAppearance ()
	{
		// FindObjectsOfTypeAll also finds components on inactive objects, so hidden screens are
		// recoloured too.
		foreach (Appearance_Button x in Resources.FindObjectsOfTypeAll<Appearance_Button>()) x.ChangeColor();
		foreach (Appearance_Image x in Resources.FindObjectsOfTypeAll<Appearance_Image>()) x.ChangeColor();
		foreach (Appearance_Text x in Resources.FindObjectsOfTypeAll<Appearance_Text>()) x.ChangeColor();
		foreach (Appearance_Toggle x in Resources.FindObjectsOfTypeAll<Appearance_Toggle>()) x.ChangeColor();

		// This is set after the repaint, so during ChangeColor it still holds the previous mode.
		selectedAppearanceMode = settings.userdata.appearance;
	}

	public static Sprite SetSprite (Sprite light, Sprite dark)
	{
		return settings.userdata.appearance == AppearanceMode.dark ? dark : light;
	}

	public static Color SetColor (Color light, Color dark)
	{
		return settings.userdata.appearance == AppearanceMode.dark ? dark : light;
	}

	public static Color InvertColor (Color color, float difference = 1)
	{
		// Each channel becomes difference minus itself and alpha is kept, so (0.2, 0.5, 1) gives
		// (0.8, 0.5, 0).
		return new Color(difference - color.r, difference - color.g, difference - color.b, color.a);
	}

	public static ColorBlock InverseColorBlock (ColorBlock block)
	{
		block.normalColor = InvertColor(block.normalColor);
		block.highlightedColor = InvertColor(block.highlightedColor);
		block.pressedColor = InvertColor(block.pressedColor);
		block.selectedColor = InvertColor(block.selectedColor);
		block.disabledColor = InvertColor(block.disabledColor);
		return block;
	}
}
