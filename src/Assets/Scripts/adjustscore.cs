using UnityEngine;
using TMPro;


/// <summary>
/// Shows the persistent player's total score every frame.
/// </summary>
public class adjustscore : MonoBehaviour
{

    public TextMeshProUGUI text;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        // Requires Player.player to have been set by Player.Start.
        text.text = Player.player.score.ToString();
    }
}
