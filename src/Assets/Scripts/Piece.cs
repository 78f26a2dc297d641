/*
 * Serializable description of one piece type: its prefab, its tile offsets, its size and how many
 * copies the generator may place.
 */
using UnityEngine;

[System.Serializable]
public class Piece
{
    public GameObject prefab;
    public string name;
    public int size;
    public int count;
    public Vector2[] tiles;
    public int maxcount;
}
