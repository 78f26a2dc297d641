/*
 * Builds a random puzzle once at startup: it packs piece shapes onto the controller's grid, turns
 * the covered cells into the empty board the player must fill, and spawns the used pieces in a
 * tray. Start copies each Piece's tile offsets from a temporary instance of its prefab. On the
 * first Update, choosepiece puts the largest pieces first, findplaceforpiece lists every cell and
 * rotation where the current piece fits, and placepiece marks the cells of one randomly chosen
 * spot. The drop areas' fill counts are the shared state, and after packing they are inverted so
 * covered cells read 0 and the rest read 10.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
/// <summary>
/// One candidate placement: the grid cell that the piece's (0,0) tile lands on, plus a rotation in
/// degrees (0, 90, 180 or 270).
/// </summary>
public class location
{
    public Vector2 loc;
    public int rotation;
    public location(Vector2 loc, int rotation)
    {
        this.loc = loc;
        this.rotation = rotation;
    }
}
public class Generator : MonoBehaviour
{
    public List<Vector2> locations = new List<Vector2>();
    public List<location> possiblelocations = new List<location>();
    public controller cc;
    public GameObject placingarea;
    public List<Piece> piece;
    public List<Piece> piecesinpuzzle = new List<Piece>();
    private int index;
    public GameObject piecelocation;
    private bool starting = true;
    private static System.Random rng = new System.Random();
    public void choosepiece()
    {
        // Sorts by size, largest first, so big shapes claim space before small ones. Equal sizes
        // are compared with rng.Next(-1, 1), which returns -1 or 0, to vary their order between
        // runs.
        piece.Sort((x, y) => x.size != y.size ? y.size.CompareTo(x.size) : rng.Next(-1, 1));
        // The caller always works on piece[0], which after the sort is one of the largest pieces
        // still left.
        index = 0;
    }
    /// <summary>
    /// Rebuilds possiblelocations from scratch with every (x, y, rotation) where each tile of
    /// piece[index] lies inside the grid and on a cell whose filled count is still below maxitems.
    /// </summary>
    public void findplaceforpiece()
    {
        int width = cc.width;
        int height = cc.height;
        bool failed;
        possiblelocations = new List<location>();
        for (int k = 0; k < 4; k++)
        {
            int rotation = k * 90;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    failed = false;
                    foreach (var offset in piece[index].tiles)
                    {
                        int newX = x;
                        int newY = y;
                        int rotatedX = 0;
                        int rotatedY = 0;
                        // Rotates the offset clockwise on the grid. For example, offset (1,0)
                        // becomes (0,-1) at 90, (-1,0) at 180 and (0,1) at 270.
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
                                failed = true;
                                break;
                        }
                        // Rejects the spot as soon as any rotated tile falls off the width ×
                        // height grid, before gettile is called with an index outside the list.
                        if (newX + rotatedX >= cc.width || newX + rotatedX < 0 || newY + rotatedY >= cc.height || newY + rotatedY < 0)
                        {
                            failed = true;
                            break;
                        }
                        var temp = cc.gettile(newX + rotatedX, newY + rotatedY);
                        // A cell counts as taken once its fill reaches maxitems, so pieces placed
                        // earlier in the same pass block this one.
                        if (temp.filled >= temp.maxitems)
                        {
                            failed = true;
                            break;
                        }
                    }
                    if (!failed)
                    {
                        possiblelocations.Add(new location(new Vector2(x, y), rotation));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Increments filled on every cell the piece covers. Bounds are not checked here, so the
    /// location is expected to come from findplaceforpiece, which has already tested every tile.
    /// </summary>
    public void placepiece(location location)
    {
        foreach (var offset in piece[index].tiles)
        {
            int newX = (int)location.loc.x;
            int newY = (int)location.loc.y;
            int rotatedX = 0;
            int rotatedY = 0;
            switch (location.rotation % 360)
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
                    break;
            }
            droparea tempdroparea = cc.gettile(newX + rotatedX, newY + rotatedY);
            tempdroparea.filled++;
        }
    }


    /// <summary>
    /// Creates each prefab only to read its dragable.tiles into the Piece, then destroys the copy.
    /// Later placement logic uses Piece.tiles.
    /// </summary>
    private void Start()
    {
        cc = FindAnyObjectByType<controller>();
        placingarea = cc.placingarea;
        foreach (Piece tempPiece in piece)
        {
            var tempobject = Instantiate(tempPiece.prefab);
            dragable tempdrag = tempobject.GetComponent<dragable>();
            tempPiece.tiles = tempdrag.tiles;
            Destroy(tempobject);
        }
    }
    /// <summary>
    /// Generation runs on the first Update rather than in Start, so controller.Start has already
    /// built the drop areas that gettile indexes into.
    /// </summary>
    private void Update()
    {
        if (starting)
        {
            choosepiece();
            int loops = 0;
            // Runs at most 101 rounds. Each round either places one copy of the largest remaining
            // piece or drops that piece for good. A round that removes a piece still counts toward
            // the limit.
            while (piece.Count > 0 && loops <= 100)
            {
                choosepiece();
                loops++;
                findplaceforpiece();
                if (possiblelocations.Count <= 0)
                {
                    piece.RemoveAt(index);
                    continue;
                }
                // Shuffles the candidates so the first one is a random fit.
                possiblelocations = possiblelocations.OrderBy(_ => rng.Next()).ToList();
                placepiece(possiblelocations[0]);
                piecesinpuzzle.Add(piece[index]);
                piece[index].count++;
                // Once a piece type has been used maxcount times, it leaves the pool and the
                // next-largest piece becomes the candidate.
                if (piece[index].count >= piece[index].maxcount)
                {
                    piece.RemoveAt(index);
                }
            }
            for (int y = 0; y < cc.height; y++)
            {
                for (int x = 0; x < cc.width; x++)
                {
                    droparea tempdroparea = cc.gettile(x, y);
                    // Inverts the board: cells covered by the generated layout become empty (0)
                    // for the player to fill, and uncovered cells get 10. checkvictory treats
                    // those as already done, and droparea.Update paints them blue.
                    if (tempdroparea.filled == 0)
                    {
                        tempdroparea.filled = 10;
                    }
                    else
                    {
                        tempdroparea.filled = 0;
                    }
                }
            }


            int tempposx = 0;
            int tempposy = 0;
            int count = 0;
            // Spawns one tray copy for each placement, so the player receives exactly the pieces
            // that tile the covered cells.
            foreach (Piece tempPiece  in piecesinpuzzle)
            {
                GameObject temp = Instantiate(tempPiece.prefab, placingarea.transform.parent);
                temp.GetComponent<RectTransform>().anchorMin = new Vector2(.5f, .5f);
                temp.GetComponent<RectTransform>().anchorMax = new Vector2(.5f, .5f);

                temp.transform.position = piecelocation.transform.position  + new Vector3(tempposx, tempposy, 0);
                count++;
                // Lays the tray out three pieces per row, 300 units apart horizontally and 400
                // lower for each new row. For example, pieces 1–3 sit at x = 0, 300, 600 and piece
                // 4 starts again at x = 0, y = -400.
                if(count % 3 == 0 && count != 0)
                {
                    tempposx = 0;
                    tempposy -= 400;
                }
                else
                {
                    tempposx += 300;
                }
                Debug.Log("Adding: "  + temp.name);
                cc.allTiles.Add(temp);
            }

            // Clearing the flag makes the generation above run only once per scene load.
            starting = false;

        }
    }
}
