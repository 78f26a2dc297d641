using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Moves a UI element so the point grabbed stays under the pointer, and marks it as the
/// controller's current drag.
/// </summary>
public class DragAndRotate : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform rectTransform;
    private Vector3 initialPivotWorldPosition;

    private Vector2 originalPivot;
    private Vector3 dragOffset;
    private controller cc;
    void Start()
    {
        // Falls back to this object's own RectTransform when none was assigned.
        if (rectTransform == null)
            rectTransform = GetComponent<RectTransform>();

        // Store the original pivot position
        originalPivot = rectTransform.pivot;
        cc = FindAnyObjectByType<controller>();
    }
    /// <summary>
    /// Turns the element about the z axis by angle degrees, then shifts it by however far its
    /// position moved.
    /// </summary>
    public void RotateObject(float angle)
    {
        Debug.Log("rotating now with chatgpt");
        // Calculate the initial pivot position in world space
        initialPivotWorldPosition = rectTransform.position;

        // Rotate the object around its initial pivot point
        rectTransform.Rotate(Vector3.forward, angle);

        // Calculate the new pivot position in world space after rotation
        Vector3 newPivotWorldPosition = rectTransform.position;

        // Calculate the translation vector to adjust the position of the object
        Vector3 translation = initialPivotWorldPosition - newPivotWorldPosition;

        // Adjust the position of the object to ensure the pivot point remains at the original position
        rectTransform.position += translation;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Calculate the initial offset between the pivot point and the drag point
        Vector3 worldPoint;
        // For a screen-space overlay canvas, pressEventCamera is null and the screen point maps
        // directly.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out worldPoint);
        // Gap from the grab point to the pivot, e.g. pivot (100,100) grabbed at (120,90) gives
        // (-20,10), so later moves keep that gap.
        dragOffset = rectTransform.position - worldPoint;
        // Registers this object so other handlers that read cc.dragging act on it.
        cc.dragging = gameObject;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Calculate the world position of the drag point
        Vector3 worldPoint;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out worldPoint);

        // Apply the initial offset to the drag point to keep the pivot point in its original position
        rectTransform.position = worldPoint + dragOffset;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
