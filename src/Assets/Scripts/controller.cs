/*
 * Runs a round of the puzzle. It builds the grid of drop areas, counts down the points available
 * as time passes and detects when every cell is filled. On victory it adds the points to the saved
 * score and grants a random cat. It also sells cats for 200 score, keeps the owned-cat list saved
 * as a '0'/'1' string in PlayerPrefs, and switches between the menu and the cat gallery. Other
 * scripts share its state: dragging holds the piece currently being dragged, and gettile maps grid
 * coordinates to drop areas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using JetBrains.Annotations;
using TMPro;
using UnityEngine.SceneManagement;
using System.Linq;


public class controller : MonoBehaviour
{
    public int width;
    public int height;
    public List<droparea> dropareas = new List<droparea>();
    public GameObject tile;
    public GameObject placingarea;
    public GameObject total;
    public List<GameObject> allTiles = new List<GameObject>();
    public GameObject dragging;
    public bool raycastblock = true;
    public GameObject victory;
    public Image victorycat;
    public TextMeshProUGUI victorymessage;
    public List<Sprite> cats = new List<Sprite>();
    public int points;
    public bool victoryachieved;
    private float timemod;

    public GameObject menu;
    public GameObject catdisplay;
    public GameObject catdisplaycontent;
    public GameObject catprefab;

    public Image boughtcatimage;
    public TextMeshProUGUI boughcattext;
    public GameObject boughtcatdisplay;
    public Sprite dog;

    /// <summary>
    /// Creates width × height tiles row by row, adding them to dropareas in the order that
    /// gettile's x + y * width index expects. Setting constraintCount to width makes the
    /// GridLayoutGroup wrap onto a new row after each width tiles.
    /// </summary>
    public void Start()
    {
        placingarea.GetComponent<GridLayoutGroup>().constraintCount = width;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                GameObject tileObject = Instantiate(tile, placingarea.transform);
                var temptile = tileObject.GetComponent<droparea>();
                temptile.x = x;
                temptile.y = y;
                dropareas.Add(temptile);
            }
        }

        victoryachieved = false;
        timemod = 0;

        raycastblock = true;
    }
    public void reload()
    {
        SceneManager.LoadScene(0, LoadSceneMode.Single);
    }

    /// <summary>
    /// Points depend on whole 10-second periods a: 100 * (1 + 1/(a+1))^-a. For example, at 0–9 s
    /// the value is 100, at 10–19 s it is 66, at 20–29 s it is 56 and at 30–39 s it is 51. Both
    /// points and the victory check stop once victory is achieved.
    /// </summary>
    public void Update()
    {
        if (!victoryachieved)
        {
            timemod += Time.deltaTime;
            float k = 1;
            // The cast applies before the division, so 25.7 s gives 25 / 10 = 2.
            int a = (int)timemod / 10;

            points = (int)(100 * Math.Pow(1 + k / (a + 1), -a));

            checkvictory();
        }
    }

    /// <summary>
    /// Returns on the first cell whose filled count is 0 or less. Padding cells set to 10 by the
    /// generator always pass, so only the cells the player must cover decide the result.
    /// </summary>
    public void checkvictory()
    {
        foreach (droparea tile in dropareas)
        {
            if (tile.filled <= 0)
            {
                return;
            }
        }
        victory.SetActive(true);
        victoryachieved = true;
        Player.player.score += points;
        PlayerPrefs.SetInt("score", Player.player.score);
        int index = UnityEngine.Random.Range(0, cats.Count);
        victorycat.sprite = cats[index];
        // Ownership is checked before addcat runs, so the message can still tell whether the cat
        // is new.
        if (Player.player.inventory.Contains(index))
        {
            victorymessage.text = "Summoned Cat " + (index + 1) + "/ " + cats.Count;

        }
        else
        {
            victorymessage.text = "Summoned New Cat " + (index + 1) + "/ " + cats.Count;
        }

        addcat(index);

        
        // Resets the timer so the next round's points start again from 100.
        timemod = 0;
    }
    public void buycat()
    {
        // With less than 200 score nothing happens. The score is charged only after the check
        // below confirms that a cat is still left to give.
        if (Player.player.score < 200)
        {
            return;
        }

        // When the player owns every cat, the dog screen is shown and no score is spent.
        if (Player.player.inventory.Count >= cats.Count)
        {

            boughtcatimage.sprite = dog;
            boughcattext.text = "Out of Cat! Dog # 1 / 1";

            boughtcatdisplay.SetActive(true);
            return;
        }
        Player.player.score -= 200;
        PlayerPrefs.SetInt("score", Player.player.score);
        List<int> availablecats = new List<int>();
        int index;
        for (int i = 0; i < cats.Count; i++)
        {
            if (!Player.player.inventory.Contains(i))
            {
                availablecats.Add(i);
            }
        }
        // Picks uniformly among the cats not yet owned. For example, with 5 cats and inventory [0,
        // 3], availablecats is [1, 2, 4].
        index = UnityEngine.Random.Range(0, availablecats.Count);
        addcat(availablecats[index]);
        Debug.Log("We're adding cat #" + availablecats[index]);
        boughtcatimage.sprite = cats[availablecats[index]];
        boughcattext.text = "Cat # " + (availablecats[index] + 1) + " / " + cats.Count;

        boughtcatdisplay.SetActive(true);
    }
    /// <summary>
    /// Duplicates are ignored. Otherwise it rewrites the whole saved string with one character per
    /// cat, in the format Player.Start reads back.
    /// </summary>
    public void addcat(int catindex)
    {
        if (Player.player.inventory.Contains(catindex))
        {
            return;
        }
        Player.player.inventory.Add(catindex);
        string outputstring = "";
        for (int i = 0; i < cats.Count; i++)
        {
            if (Player.player.inventory.Contains(i))
            {
                outputstring += "1";
            }
            else
            {
                outputstring += "0";
            }
        }
        PlayerPrefs.SetString("cats", outputstring);
    }

    /// <summary>
    /// No bounds check is done here. Callers test x and y against width and height first, because
    /// an x outside the range would silently return a cell in a neighbouring row.
    /// </summary>
    public droparea gettile(int x, int y)
    {
        int index = x + (y * width);
        return dropareas[index];
    }

    public void openmenu()
    {
        menu.SetActive(true);
    }
    public void closemenu()
    {
        menu.SetActive(false);
    }

    public void showcats()
    {
        catdisplay.SetActive(true);
        // Sorting first lists the gallery in cat-number order.
        Player.player.inventory.Sort();
        for (int i = 0; i < catdisplaycontent.transform.childCount; i++)
        {
            // Removes the entries from a previous visit before adding new ones.
            Destroy(catdisplaycontent.transform.GetChild(i).gameObject);
        }
        foreach (var cat in Player.player.inventory)
        {
            GameObject tempobject = Instantiate(catprefab, catdisplaycontent.transform);
            tempobject.GetComponentInChildren<TextMeshProUGUI>().text = "cat #" + (cat + 1);
            tempobject.GetComponentInChildren<Image>().sprite = cats[cat];
        }



        closemenu();
    }

    public void closecats()
    {
        catdisplay.SetActive(false);
        openmenu();
    }

    public void quit()
    {
        Application.Quit();
    }
}
