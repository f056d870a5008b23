/*
 * Shows a tooltip when the pointer enters this object. A copy of MainManager's descriptionScreen
 * is placed at the pointer's screen position under the first Canvas found. Its text is the German
 * or English string chosen by LanguageManager.SetText. A coroutine then checks every 1.5 seconds
 * whether the pointer is over that tooltip, and destroys it once it is not.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameobjectDescription : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string txtDeutsch;
    public string txtEnglisch;
    private GameObject label;
    private EventSystem eventSystem;
    private List<RaycastResult> gameobjectsHit = new List<RaycastResult>();

    public void OnPointerEnter(PointerEventData eventData)
    {
        // A destroyed Unity object compares equal to null, so a new tooltip is created only after
        // the previous one is gone.
        if (label != null) return;
        label = Instantiate(FindObjectOfType<MainManager>().descriptionScreen, eventData.position, Quaternion.identity, FindObjectOfType<Canvas>().transform);
        label.GetComponentInChildren<TextMeshProUGUI>().text = LanguageManager.SetText(txtDeutsch, txtEnglisch);
        StartCoroutine(DestroyDescription());
    }
    public IEnumerator DestroyDescription()
    {
        yield return new WaitForSeconds(1.5f);
        if (IsHover())
        {
            StartCoroutine(DestroyDescription());
        }
        else
        {
            Destroy(label);
        }
    }
    private bool IsHover()
    {
        if(label == null)
        {
            return false;
        }
        PointerEventData data = new PointerEventData(eventSystem)
        {
            position = Input.mousePosition
        };
        // Get all gameobjects hit - put into gameobjectsHit list.   
        EventSystem.current.RaycastAll(data, gameobjectsHit);
        if (gameobjectsHit.Count < 1)
        {
            return false;
        }
        foreach (RaycastResult child in gameobjectsHit)
        {
            // Only a hit on the tooltip's root object counts; a match makes DestroyDescription
            // wait another 1.5 seconds.
            if (child.gameObject == label)
            {
                return true;
            }
        }
        return false;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        return;
    }
}
