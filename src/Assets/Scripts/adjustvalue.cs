using UnityEngine;
using TMPro;


/// <summary>
/// Shows the points the current puzzle would award every frame; the value drops as time passes.
/// </summary>
public class adjustvalue : MonoBehaviour
{
    public TextMeshProUGUI text;

    public controller cc;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        cc = FindAnyObjectByType<controller>();
        text = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        text.text = cc.points.ToString();
    }
}
