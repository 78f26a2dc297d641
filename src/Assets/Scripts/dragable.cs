/*
 * Lets the player drag a puzzle piece between its tray position, the board and the background.
 * OnBeginDrag releases the board cells the piece covered, lifts it to the top of the hierarchy and
 * turns off its raycast target so drops reach what lies underneath. While dragging, the piece
 * follows the pointer, shifted by one of four offsets chosen by its child's rotation. A drop
 * handler (droparea or dropzone2) may set endposition, parent and returntoorigin, and OnEndDrag
 * applies those values or sends the piece home. It shares controller.dragging with the drop
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class dragable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    /// <summary>
    /// Home position and parent, captured in Start, used when a drag ends without a valid drop.
    /// </summary>
    public Vector3 origin;
    public Transform originparent;

    public Vector3 startingposition;
    public Vector3 endposition;
    public Transform parent;

    /// <summary>
    /// Grid offsets of the cells this shape covers, relative to the cell the piece is dropped on.
    /// </summary>
    public Vector2[] tiles;
    public controller cc;
    Image image;

    public int sizex;
    public int sizey;
    public bool returntoorigin;

    /// <summary>
    /// Screen offsets applied for the child rotation 0, 90, 180 and 270 degrees, in that order.
    /// </summary>
    public Vector2[] offsets;

    public bool updateneeded = true;
    public void tofront()
    {
        GetComponent<Canvas>().sortingOrder = 2;
    }


    public void toback()
    {
        GetComponent<Canvas>().sortingOrder = 1;
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("begining drag of:  " + name);
        cc.dragging = gameObject;
        startingposition = transform.position;
        endposition = startingposition;
        parent = transform.parent;
        // Assumes failure until a drop handler clears this flag.
        returntoorigin = true;
        // If the piece sits on a board cell, each cell it covered gets its count decremented, so
        // that space is free while the piece is being moved.
        if (gameObject.transform.parent.GetComponent<droparea>() != null)
        {

            droparea temp = parent.gameObject.GetComponent<droparea>();
            foreach (var offset in tiles)
            {
                int rotatedX = 0;
                int rotatedY = 0;
                // The shape rotates as child 0, so its z angle decides the tile rotation, using
                // the same clockwise mapping as droparea.OnDrop.
                int rotation = ((int)transform.GetChild(0).rotation.eulerAngles.z);
                Debug.Log("Rotation is now: " + rotation);
                switch (rotation %= 360)
                {
                    case 0:
                        rotatedX = (int)offset.x;
                        rotatedY = (int)offset.y;
                        break;
                    case 90:
                        rotatedX = (int)offset.y;
                        rotatedY = -(int)offset.x;
                        break;
                    case 180:
                        rotatedX = -(int)offset.x;
                        rotatedY = -(int)offset.y;
                        break;
                    case 270:
                        rotatedX = -(int)offset.y;
                        rotatedY = (int)offset.x;
                        break;
                    default:
                        Debug.LogError("Invalid rotation value! Must be 0, 90, 180, or 270.");
                        // On an angle other than a right angle, the drag setup stops here, before
                        // the raycast target is turned off and before the piece is reparented.
                        return;
                }
                int newX = temp.x + rotatedX;
                int newY = temp.y + rotatedY;
                droparea tempdroparea = cc.gettile(newX, newY);
                tempdroparea.filled--;
            }
        }

        // With raycasts off, the pointer hits the drop area or background under the piece, so
        // their OnDrop handlers can run.
        image.raycastTarget = false;


        // Moving the piece to the root and last sibling draws it above the board and the tray
        // while dragging.
        transform.SetParent(transform.root.transform);
        transform.SetAsLastSibling();
        
        // Positions the piece under the pointer at once instead of waiting for the first move
        // event.
        OnDrag(eventData);
        return;
    }

    public void OnDrag(PointerEventData eventData)

    {

        Vector2 offset = new Vector2(0, 0);

        // The angle is cast to int and must match exactly. Any other value leaves the offset at
        // zero.
        int rotation = ((int)transform.GetChild(0).rotation.eulerAngles.z);
        if (rotation == 0)
        {
            offset = offsets[0];
        }
        if (rotation == 90)
        {
            offset = offsets[1];


        }
        if (rotation == 180)
        {
            offset = offsets[2];

        }
        if (rotation == 270)
        {
            offset = offsets[3];
        }

        transform.position = eventData.position + offset;
        Debug.Log("on drag");

    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // A drop handler clears returntoorigin, so reaching here with it set means the drop was
        // rejected or missed, and the piece goes home.
        if (returntoorigin == true)
        {
            endposition = origin;
            parent = originparent;
        }
        transform.SetParent(parent, true);
        transform.position = endposition;
        // Flags Update to realign the piece inside its new parent on the next frame.
        if (parent != originparent)
        {
            updateneeded = true;
        }

        image.raycastTarget = true;

        if (endposition == startingposition)
        {
            droparea temp = transform.parent.gameObject.GetComponent<droparea>();
            if (temp != null)
            {
                temp.filled++;
            }
        }
        cc.dragging = null;
    }


    public void Start()
    {
        image = GetComponent<Image>();
        cc = FindAnyObjectByType<controller>();
        origin = transform.position;
        originparent = transform.parent;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            Debug.Log("we should rotate");
        }
    }

    public void Update()
    {
        // Runs once per flag. When the parent is a drop area, it sets anchoredPosition to the
        // offset for the current rotation, so the shape lines up with the cell's grid.
        if (updateneeded)
        {
            Vector2 offset = new Vector2(0, 0);

            int rotation = ((int)transform.GetChild(0).rotation.eulerAngles.z);
            Debug.Log("rotating: " + rotation);
            if (rotation == 0)
            {
                offset = offsets[0];
            }
            if (rotation == 90)
            {
                offset = offsets[1];


            }
            if (rotation == 180)
            {
                offset = offsets[2];

            }
            if (rotation == 270)
            {
                offset = offsets[3];
            }
            Debug.Log(name);
            Debug.Log(offset);

            Vector3 position = new Vector3(offset.x, offset.y, 0);

            var rt = GetComponent<RectTransform>();
            if (transform.parent.GetComponent<droparea>() != null)
                rt.anchoredPosition = position;
            Debug.Log(rt.localPosition);
            updateneeded = false;
        }
    }
}
