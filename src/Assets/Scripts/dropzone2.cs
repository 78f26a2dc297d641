/*
 * Handles drops on, and right-clicks over, the background. A dropped piece stays where it was
 * released, with the background as its new parent. A right-click while a piece is being dragged
 * rotates that piece's shape by 90 degrees and moves the piece under the pointer with the offset
 * for the new angle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class dropzone2 : MonoBehaviour, IDropHandler, IPointerClickHandler
{
    public controller cc;


    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("Placed on background");
        // Uses controller.dragging instead of the event's object, and keeps the piece's current
        // position. Clearing returntoorigin stops the end-drag handler from sending it home.
        dragable tempdrag = cc.dragging.GetComponent<dragable>();
        tempdrag.endposition = cc.dragging.transform.position;
        Debug.Log("Position" + tempdrag.endposition);
        tempdrag.returntoorigin = false;
        tempdrag.parent = transform;
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            Debug.Log("we should rotate");
            // controller.dragging is set only between begin and end of a drag, so a right-click
            // with nothing held does nothing.
            if (cc.dragging != null)
            {
                Debug.Log("rotating!");
                RectTransform rectTransform = cc.dragging.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
                // Centring the pivot makes the shape turn in place. Four clicks bring it back to 0
                // degrees.
                rectTransform.pivot = new Vector2(.5f, .5f);

                cc.dragging.transform.GetChild(0).Rotate(0, 0, 90);
                Vector2 offset = new Vector2(0, 0);

                int rotation = ((int)cc.dragging.transform.GetChild(0).rotation.eulerAngles.z);
                if (rotation == 0)
                {
                    offset = cc.dragging.GetComponent<dragable>().offsets[0];
                }
                if (rotation == 90)
                {
                    offset = cc.dragging.GetComponent<dragable>().offsets[1];


                }
                if (rotation == 180)
                {
                    offset = cc.dragging.GetComponent<dragable>().offsets[2];

                }
                if (rotation == 270)
                {
                    offset = cc.dragging.GetComponent<dragable>().offsets[3];
                }

                // Moves the piece at once so its placement matches the new rotation, using the
                // same offset table as dragable.OnDrag.
                cc.dragging.GetComponent<RectTransform>().transform.position = eventData.position + offset;
            }
        }
    }

    public void Start()
    {
        cc = FindAnyObjectByType<controller>();
    }

}
