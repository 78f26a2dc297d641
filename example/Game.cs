// The host's part that Unity plays: scene 0 as its editor would hold it, the frames, and the pointer
// events and button clicks that a player's typed commands make (see README).
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static UnityEngine.EventSystems.PointerEventData;

/// <summary>
/// Holds the pointer that typed commands move: dragged and pointer are shared by Press, Let and
/// Event, so a drag begun by one command is carried on and ended by a later one.
/// </summary>
public class Game
{
    /// <summary>
    /// Set by Press, possibly replaced by whatever a begin-drag handler leaves in pointerDrag, and
    /// cleared by Let; null means nothing is held.
    /// </summary>
    public GameObject dragged;
    public Vector2 pointer;
    /// <summary>
    /// Searched for on every read, so after a scene is rebuilt these give the new scene's objects
    /// rather than the old ones; Run relies on this to notice a reload.
    /// </summary>
    public controller cc => UnityEngine.Object.FindAnyObjectByType<controller>();
    public Generator generator => UnityEngine.Object.FindAnyObjectByType<Generator>();
    GameObject background => UnityEngine.Object.FindAnyObjectByType<dropzone2>().gameObject;

    public Game()
    {
        PlayerLoop.Reset();
        // Registers Build as scene 0 before building it, so a later load of scene 0 has something
        // to run.
        SceneManager.scenes[0] = Build;
        Build();
    }

    // A new scene's first frames: everything starts, the puzzle is made and its pieces are dealt and start.
    public void Begin()
    {
        PlayerLoop.Step(0);
        PlayerLoop.Step(0);
    }

    // One command, one frame; a command that can't be carried out is answered with a line, and false.
    public bool Run(string line)
    {
        // Empty entries are dropped, so extra spaces are harmless; a blank line leaves no words,
        // and words[0] then throws IndexOutOfRangeException, which is reported like an unknown
        // command.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Action input;
        float wait;
        try
        {
            // Every word after the command must parse as a number, even for commands that take
            // none, so "menu x" is refused; ToArray parses them all now, inside the try.
            var n = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
            // Only wait lets game time pass: "wait 2.5" gives a 2.5 step and no input, and a
            // negative value is refused.
            wait = words[0] == "wait" ? In(n[0], float.MaxValue) : 0;
            // Builds the input without running it; lookups such as allTiles[(int)n[0]] happen
            // here, so a bad index is caught below, while anything that fails inside the action
            // happens later, in the frame.
            input = words[0] switch
            {
                "drag" => Press(cc.allTiles[(int)n[0]].transform.GetChild(0).GetChild(0).gameObject, InputButton.Left),
                "grab" => Press(cc.allTiles[(int)n[0]], InputButton.Left),
                "turn" => Send<IPointerClickHandler>(background, h => h.OnPointerClick(Event(InputButton.Right))),
                "drop" => DropOn(cc.gettile((int)In(n[0], cc.width - 1), (int)In(n[1], cc.height - 1)).gameObject),
                "place" => Let(background, new Vector2(n[0], n[1])),
                "release" => Let(null, pointer),
                "slide" => Slide(cc.victorycat.gameObject, new Vector2(n[0], n[1])),
                "spin" => With(cc.victorycat.GetComponent<DragAndRotate>().RotateObject, n[0]),
                "wait" => null,
                "menu" => cc.openmenu,
                "closemenu" => cc.closemenu,
                "cats" => cc.showcats,
                "closecats" => cc.closecats,
                "buy" => cc.buycat,
                "again" => cc.reload,
                "volume" => With(Player.player.adjustvolume, In(n[0], 1)),
                "close" => UnityEngine.Object.FindAnyObjectByType<closeonclick>().close,
                "quit" => cc.quit,
                _ => throw new FormatException()
            };
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentOutOfRangeException or NullReferenceException)
        {
            // Only these four exception types become a refusal; any other one still propagates out
            // of Run.
            Console.WriteLine("? " + line + ": no such command, piece, tile or number here");
            return false;
        }
        // If the frame swapped in a different controller, as a reload would, the new scene gets
        // its two starting frames before the screen is read.
        var scene = cc;
        PlayerLoop.Step(wait, input);
        if (cc != scene) Begin();
        return true;
    }

    /// <summary>
    /// Binds the number now, so the frame calls the method with the value typed.
    /// </summary>
    static Action With(Action<float> call, float value) => () => call(value);

    /// <summary>
    /// Accepts 0 through max inclusive, and NaN fails both tests; "drop 4.5 0" on a width of 5 is
    /// refused, because the check runs before the cast, and 4.5 &gt; 4.
    /// </summary>
    static float In(float value, float max) => value >= 0 && value <= max ? value : throw new ArgumentOutOfRangeException();

    /// <summary>
    /// A fresh event each time, carrying the current pointer and held object.
    /// </summary>
    PointerEventData Event(InputButton button) => new() { position = pointer, button = button, pointerDrag = dragged };

    static Action Send<T>(GameObject target, Action<T> call) => () =>
    {
        // A target with no component implementing T is skipped silently.
        if (target.GetComponent<T>() is T handler) PlayerLoop.Safely(() => call(handler));
    };

    // Pressing on a target and starting to drag it.
    public Action Press(GameObject target, InputButton button) => () =>
    {
        // The press happens where the target is, so the drag starts from its own position.
        pointer = target.transform.position;
        dragged = target;
        var data = Event(button);
        Send<IBeginDragHandler>(target, h => h.OnBeginDrag(data))();
        // Reads back pointerDrag, because the begin-drag handler shares this event and can change
        // what later drags and drops act on.
        dragged = data.pointerDrag;
    };

    // Moving what is dragged to a point and letting go there: OnDrop on the target under it, then OnEndDrag.
    public Action Let(GameObject over, Vector2 at) => () =>
    {
        // Letting go with nothing held, as with a second "release", does nothing.
        if (dragged == null) return;
        // Set before the events are built, so OnDrag, OnDrop and OnEndDrag all carry the new
        // position.
        pointer = at;
        Send<IDragHandler>(dragged, h => h.OnDrag(Event(InputButton.Left)))();
        if (over != null) Send<IDropHandler>(over, h => h.OnDrop(Event(InputButton.Left)))();
        Send<IEndDragHandler>(dragged, h => h.OnEndDrag(Event(InputButton.Left)))();
        dragged = null;
    };

    /// <summary>
    /// Lets go exactly on the tile's position, with the tile as the drop target.
    /// </summary>
    Action DropOn(GameObject tile) => Let(tile, tile.transform.position);

    /// <summary>
    /// Press and release within one frame with no drop target, so only the target's own drag
    /// handlers see the move.
    /// </summary>
    Action Slide(GameObject target, Vector2 to) => () =>
    {
        Press(target, InputButton.Left)();
        Let(null, to)();
    };

    // What the player sees, read from the scene's own objects.
    public string Screen()
    {
        // Piece i's name comes from the generator's list at the same index as allTiles.
        var (s, cc, placed) = (new StringBuilder(), this.cc, generator.piecesinpuzzle);
        // One row per y from the top, one letter per tile: green gives G, red gives R and every
        // other colour B, so a 5-wide row reads like " G G B R B".
        for (int y = 0; y < cc.height; y++)
            s.AppendLine(string.Concat(Enumerable.Range(0, cc.width).Select(x => cc.gettile(x, y).GetComponent<Image>().color)
                .Select(c => c == Color.green ? " G" : c == Color.red ? " R" : " B")));
        for (int i = 0; i < cc.allTiles.Count; i++)
        {
            var piece = cc.allTiles[i].GetComponent<dragable>();
            var tile = piece.transform.parent.GetComponent<droparea>();
            s.AppendLine($"piece {i} {placed[i].name} {string.Join(" ", piece.tiles)}: "
                + (cc.dragging == piece.gameObject ? "held" : tile != null ? $"on tile {tile.x},{tile.y}"
                    : piece.transform.position == piece.origin ? "in the tray" : "off the board at " + piece.transform.position)
                + ", turned " + piece.transform.GetChild(0).rotation.eulerAngles.z);
        }
        foreach (var t in UnityEngine.Object.FindObjectsByType<Transform>())
        {
            if (t.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text) s.AppendLine(t.name + ": " + text.text);
            // Images without a sprite, such as tiles and cells, are left out.
            if (t.GetComponent<Image>()?.sprite is Sprite picture)
                s.AppendLine($"{t.name}: [{picture.name}] at {t.position}, turned {t.rotation.eulerAngles.z}");
        }
        var music = Player.player.musicplayer;
        // With no clip, the song name prints empty.
        return s.Append($"song: {music.clip?.name}, music volume {music.volume}").ToString();
    }

    // Scene 0, as the Unity scene holds it.
    static void Build()
    {
        var player = new GameObject("Player").AddComponent<Player>();
        player.musicplayer = player.gameObject.AddComponent<AudioSource>();
        player.soundeffectplayer = player.gameObject.AddComponent<AudioSource>();
        // Lengths count as seconds of game time, since the AudioSource here measures a clip's
        // length against Time.time.
        player.musics = new() { new AudioClip { name = "Purring", length = 150 }, new AudioClip { name = "Whiskers", length = 200 } };
        player.sounds = new() { new AudioClip { name = "drop", length = 1 } };

        var canvas = new GameObject("canvas");
        canvas.AddComponent<Canvas>();
        var background = Child("background", canvas);
        background.AddComponent<Image>();
        background.AddComponent<dropzone2>();
        var board = Child("placingarea", background);
        board.AddComponent<GridLayoutGroup>();
        var tray = Child("piecelocation", background);
        // The tray sits to the left of and above the background's middle, apart from the board.
        tray.transform.localPosition = new Vector3(-900, 300, 0);
        var tutorial = Text("tutorial", canvas, "Fill the green tiles with the pieces; a right click turns the one you drag.").gameObject;
        var close = Child("close", tutorial).AddComponent<closeonclick>();
        close.thingtoclose = tutorial;
        // Both fields are set on the close object, which holds the tutorial to close.
        close.closeonstart = true;

        var cc = Child("controller", canvas).AddComponent<controller>();
        // A 5 by 4 board; drop checks x against width-1 and y against height-1.
        cc.width = 5;
        cc.height = 4;
        cc.placingarea = board;
        cc.tile = Prefab("tile");
        cc.tile.AddComponent<Image>();
        var tile = cc.tile.AddComponent<droparea>();
        tile.snap = true;
        // Each tile snaps what is dropped on it and takes at most one item.
        tile.maxitems = 1;
        // Panels are built inactive, so each stays hidden until something switches it on.
        cc.victory = Panel("victory", canvas);
        cc.victorycat = Child("cat", cc.victory).AddComponent<Image>();
        cc.victorycat.gameObject.AddComponent<DragAndRotate>();
        cc.victorymessage = Text("message", cc.victory, "");
        cc.menu = Panel("menu", canvas);
        Text("buttons", cc.menu, "cats, buy, again, volume V, closemenu, quit");
        cc.catdisplay = Panel("cat display", canvas);
        cc.catdisplaycontent = Child("content", cc.catdisplay);
        cc.catprefab = Prefab("cat");
        cc.catprefab.AddComponent<Image>();
        Text("name", cc.catprefab, "");
        cc.boughtcatdisplay = Panel("bought cat", canvas);
        cc.boughtcatimage = Child("cat", cc.boughtcatdisplay).AddComponent<Image>();
        cc.boughcattext = Text("message", cc.boughtcatdisplay, "");
        cc.cats = new[] { "Tabby", "Calico", "Siamese", "Tuxedo", "Ginger" }.Select(n => new Sprite { name = n }).ToList();
        cc.dog = new Sprite { name = "Dog" };

        Text("points", canvas, "").gameObject.AddComponent<adjustvalue>();
        Text("score", canvas, "").gameObject.AddComponent<adjustscore>();
        var generator = Child("generator", canvas).AddComponent<Generator>();
        generator.piecelocation = tray;
        // Cells are x,y pairs in tile units; each shape begins at 0,0.
        generator.piece = new()
        {
            Shape("dot", 0, 0), Shape("pair", 0, 0, 1, 0), Shape("line", 0, 0, 1, 0, 2, 0),
            Shape("corner", 0, 0, 0, 1, 1, 1), Shape("square", 0, 0, 1, 0, 0, 1, 1, 1), Shape("tee", 0, 0, 1, 0, 2, 0, 1, 1)
        };
    }

    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        // worldPositionStays is false, so the child keeps its own local position rather than being
        // moved to preserve a world one.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static GameObject Panel(string name, GameObject parent)
    {
        var panel = Child(name, parent);
        panel.SetActive(false);
        return panel;
    }

    static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

    static TextMeshProUGUI Text(string name, GameObject parent, string text)
    {
        var label = Child(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    // A piece: its frame, under it the shape that turns about its middle, under that a cell a tile (x right, y down).
    static Piece Shape(string name, params int[] xy)
    {
        // Pairs up the numbers: corner's 0,0,0,1,1,1 gives cells (0,0), (0,1), (1,1); an odd count
        // leaves a last chunk of one, and c[1] then throws.
        var cells = xy.Chunk(2).Select(c => new Vector2(c[0], c[1])).ToArray();
        var root = Prefab(name);
        root.AddComponent<Image>();
        root.AddComponent<Canvas>().sortingOrder = 1;
        var frame = root.AddComponent<dragable>();
        frame.tiles = cells;
        frame.updateneeded = false;
        var shape = Child("shape", root);
        // The cells' average in units of 100, with y flipped so it grows downward: corner gives
        // (33.3, -66.7), pair gives (50, 0).
        var middle = new Vector3(cells.Average(c => c.x) * 100, -cells.Average(c => c.y) * 100, 0);
        shape.transform.localPosition = middle;
        foreach (var c in cells)
        {
            var cell = Child("cell", shape);
            // Cells are placed relative to the middle, so turning the shape turns them about it;
            // pair's cells end up at (-50, 0) and (50, 0).
            cell.transform.localPosition = new Vector3(c.x * 100, -c.y * 100, 0) - middle;
            var part = cell.AddComponent<subdragable>();
            part.parentofall = root;
            part.image = cell.AddComponent<Image>();
        }
        // For each turn, from the pointer on the first cell to the frame.
        frame.offsets = new Vector2[4];
        // Records the offset after 0, 1, 2 and 3 quarter turns, turning the shape after each, so
        // the fourth turn brings it back to 0°; at turn 0, a first cell at 0,0 sits on the frame,
        // so that offset is zero.
        for (int k = 0; k < 4; k++, shape.transform.Rotate(0, 0, 90))
            frame.offsets[k] = root.transform.position - shape.transform.GetChild(0).position;
        // size is the number of cells.
        return new Piece { prefab = root, name = name, size = cells.Length, maxcount = 2 };
    }
}
