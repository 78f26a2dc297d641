/*
 * Board cell that receives dropped pieces and shows its own state by colour. OnDrop checks that
 * every cell the rotated shape would cover is on the grid and not full, and only then increments
 * all of them. It then tells the piece where to end up and that it should not return home. Update
 * colours the cell from its filled count, which the generator, the drag code and this drop handler
 * all change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class droparea : MonoBehaviour, IDropHandler
{
    public bool snap;
    /// <summary>
    /// Number of pieces covering this cell. The generator sets cells outside the puzzle to 10.
    /// </summary>
    public int filled;

    public int x;
    public int y;
    Image image;
    controller cc;
    public int maxitems = 1;
    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("Placed on " + x + "x" + y);
        GameObject dropped = eventData.pointerDrag;
        // The drop is received by a child part of the piece, and subdragable.parentinfo leads back
        // to the piece's dragable.
        dragable draggablePiece = dropped.GetComponent<subdragable>().parentinfo;
        List<droparea> temp = new List<droparea>();
        foreach (var offset in draggablePiece.tiles)
        {
            int rotatedX = 0;
            int rotatedY = 0;
            // Reads the rotation from the piece being dragged. Each offset is rotated the same way
            // as in the generator and the drag code.
            int rotation = ((int)cc.dragging.transform.GetChild(0).rotation.eulerAngles.z);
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
                    return;
            }
            int newX = x + rotatedX;
            int newY = y + rotatedY;
            // Any tile off the grid rejects the whole drop before anything is changed, so
            // returntoorigin stays true and the piece goes back to its tray spot.
            if (newX >= cc.width || newX < 0 || newY >= cc.height || newY < 0)
            {
                Debug.Log("out of bounds");
                return;
            }
            droparea tempdroparea = cc.gettile(newX, newY);
            if (tempdroparea.filled >= tempdroparea.maxitems)
            {
                Debug.Log("full!");
                return;
            }
            // Cells are collected first and incremented only after every tile has passed, so a
            // partial fit never leaves stray counts.
            temp.Add(tempdroparea);
            Debug.Log("We are checking: " + tempdroparea.x + "x" + tempdroparea.y);

        }
        foreach (droparea newdrop in temp)
        {
            Debug.Log("We are filling: " + newdrop.x + "x" + newdrop.y);
            newdrop.filled++;
        }
        // These fields are applied by dragable's end-drag handler. With snap set, the piece lands
        // on this cell's position instead of the pointer's position.
        draggablePiece.endposition = eventData.position;
        if (snap)
        {
            Debug.Log("snapping here");
            draggablePiece.endposition = transform.position;
        }
        draggablePiece.parent = transform;



        draggablePiece.returntoorigin = false;



        Debug.Log(name);

        Player.player.playsound(0);
        return;
    }

    public void Start()
    {
        image = GetComponent<Image>();
        cc = FindAnyObjectByType<controller>();
    }
    public void Update()
    {
        // A cell with more than 10 slots keeps its colour unchanged.
        if (maxitems > 10)
        {
            return;
        }
        // Red means full and green means room is left. A count of 10 or more, the generator's
        // padding value, overrides both with blue.
        if (filled >= maxitems)
        {
            image.color = Color.red;
        }
        else
        {
            image.color = Color.green;
        }
        if (filled >= 10)
        {
            image.color = Color.blue;
        }
    }
}
