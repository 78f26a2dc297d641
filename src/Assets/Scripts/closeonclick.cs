/*
 * Hides a target object when close is called, and also on Start if closeonstart is set and the
 * player already has a positive score.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class closeonclick : MonoBehaviour
{
    public GameObject thingtoclose;
    public bool closeonstart;
    public void close()
    {
        thingtoclose.SetActive(false);
        Debug.Log("closing the thing");
    }
    public void Start()
    {
        if (Player.player.score > 0 && closeonstart)
        {
            close();
        }
    }
}
