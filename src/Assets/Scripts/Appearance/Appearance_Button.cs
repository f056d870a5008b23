/*
 * Replaces this object's Button colour block with AppearanceManager.InverseColorBlock of its
 * current colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class Appearance_Button : MonoBehaviour
{
    public void ChangeColor()
    {
        Button b = gameObject.GetComponent<Button>();
        b.colors = AppearanceManager.InverseColorBlock(b.colors);
    }
}
