/*
 * Zooms this object with the mouse wheel: each scroll adds scrollDelta.y times zoomSpeed to every
 * scale axis, clamped per axis between the scale captured in Awake and maxZoom times that scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI : MonoBehaviour, IScrollHandler
{
    [SerializeField]
    private float zoomSpeed = .1f, maxZoom = 10;

    private Vector3 initialScale;

    private void Awake()
    {
        this.initialScale = transform.localScale;
    }

    public void OnScroll(PointerEventData eventData)
    {
        Vector3 deltaScale = Vector3.one * (eventData.scrollDelta.y * zoomSpeed);
        Vector3 desiredScale = transform.localScale + deltaScale;

        desiredScale = ClampDesiredScale(desiredScale);

        transform.localScale = desiredScale;
    }

    /// <summary>
    /// From scale 1 with zoomSpeed 0.1, a scroll of 1 gives 1.1, and the result always stays
    /// between 1 and 10.
    /// </summary>
    private Vector3 ClampDesiredScale(Vector3 desiredScale)
    {
        desiredScale = Vector3.Max(initialScale, desiredScale);
        desiredScale = Vector3.Min(initialScale * maxZoom, desiredScale);

        return desiredScale;
    }
}
