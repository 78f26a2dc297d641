/*
 * Lets a child UI element drag its parent puzzle piece through Unity's EventSystem drag handlers.
 * OnBeginDrag frees the grid tiles the piece covered, lifts it to the root for drawing on top and
 * turns off raycasts, OnDrag keeps it under the pointer, and OnEndDrag sets it into
 * parentinfo.parent at endposition, or back to origin while returntoorigin is still set. The
 * controller's dragging and raycastblock fields are shared state: Update copies raycastblock onto
 * this image each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class subdragable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, IDropHandler
{
    public GameObject parentofall;
    controller cc;

    public dragable parentinfo;

    public Image image;
    public Image ourimage;

    public bool target = true;

    public void OnBeginDrag(PointerEventData eventData)
    {
        
        // Setting pointerDrag to null drops the drag, so the EventSystem sends no OnDrag or
        // OnEndDrag for a right-button gesture.
        if (eventData.button == PointerEventData.InputButton.Right)
        {            
            Debug.Log("Right mouse button drag!");
            eventData.pointerDrag = null;
            return;
        }
         
        

        Debug.Log("begining drag of:  " + parentofall.name);
        cc.dragging = parentofall;

        
        parentinfo.startingposition = transform.position;
       parentinfo.endposition = parentinfo.startingposition;



        //we need to pull the piece out of the "cookie cutter" spot
        parentinfo.parent = parentinfo.transform.parent;
        // Unless other code clears this flag before OnEndDrag, the piece goes back to its origin.
        parentinfo.returntoorigin = true;

        if(parentinfo.transform.parent.GetComponent<droparea>() != null)
        {

            droparea cookie = parentinfo.parent.gameObject.GetComponent<droparea>();
            foreach(Vector2 p in parentinfo.tiles)
            {
                int realtilex = 0;
                int realtiley = 0;
                // Each tile offset is turned by the piece's z rotation before the grid lookup,
                // e.g. tile (1,0) at 90 degrees gives (0,-1).
                int rotation = (int)eventData.pointerDrag.transform.rotation.eulerAngles.z;

                Debug.Log("Rotation is now: " + rotation);

                // The angle is truncated to int, so only exact quarter turns match; the default
                // case leaves OnBeginDrag early, skipping the lift and raycast changes below.
                switch (rotation % 360)
                {
                    case 0:
                        realtilex = (int)p.x;
                        realtiley = (int)p.y;
                        break;
                    case 90:
                        realtilex = (int)p.y;
                        realtiley = -(int)p.x;
                        break;
                    case 180:
                        realtilex = -(int)p.x;
                        realtiley = -(int)p.y;
                        break;
                    case 270:
                        realtilex = -(int)p.y;
                        realtiley = (int)p.x;
                        break;
                    default:
                        Debug.LogError("Invalid rotation value! Must be 0, 90, 180, or 270.");
                        return;
                }

                droparea newtile = cc.gettile(cookie.x + realtilex,  cookie.y + realtiley);
                Debug.Log("clearing:" + newtile.name);
                // filled counts the pieces covering a tile; this releases this piece's share of
                // it.
                newtile.filled--;

                
            }
        }

        // With its own raycast off, the pointer reaches the objects under the dragged piece.
        image.raycastTarget = false;

        // Moving the piece to the root and last sibling draws it above the other UI.
        parentinfo.transform.SetParent(transform.root.transform);
        parentinfo.transform.SetAsLastSibling();
        parentinfo.tofront();
        // Each subdragable's Update reads this flag, so every piece stops taking raycasts while
        // one is dragged.
        cc.raycastblock = false;
        target = false;
        // Places the piece under the pointer in the same frame the drag starts.
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 offset = new Vector2(0, 0);

        // The offset index follows the first child's rotation; any angle other than 0, 90, 180 or
        // 270 leaves the offset at zero.
        int rotation = (int)parentinfo.transform.GetChild(0).rotation.eulerAngles.z;
        if (rotation == 0)
        {
            offset = parentinfo.offsets[0];
        }
        if (rotation == 90)
        {
            offset = parentinfo.offsets[1];
             
        }
        if (rotation == 180)
        {
            offset = parentinfo.offsets[2];
            
        }
        if (rotation == 270)
        {
            offset = parentinfo.offsets[3];
            
        }

        parentinfo.transform.position = (eventData.position + offset);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (parentinfo.returntoorigin)
        {
            parentinfo.endposition = parentinfo.origin;
            parentinfo.parent = parentinfo.originparent;
        }

        // The parent is set first and the position afterwards, so endposition is the final world
        // position.
        parentofall.transform.SetParent(parentinfo.parent, true);
        parentofall.transform.position = parentinfo.endposition;

        // Parents are compared by name, so two distinct parents with the same name count as
        // unchanged.
        if (parentinfo.parent.name != parentinfo.originparent.name)
        {
            Debug.Log(parentinfo.parent.name + " " + parentinfo.originparent.name);
            parentinfo.updateneeded = true;
        }

        image.raycastTarget = true;
        target = true;

        cc.dragging = null;
        parentinfo.toback();
        cc.raycastblock = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    void Start()
    {
        
        cc = FindAnyObjectByType<controller>();
        parentinfo = parentofall.GetComponent<dragable>();


        ourimage = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        ourimage.raycastTarget = cc.raycastblock;
    }

    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("this shouldn't happen");
    }
}
