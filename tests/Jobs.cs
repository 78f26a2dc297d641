/*
 * Each fact builds a game with Play, drives it with command lines through Run or with direct
 * pointer calls, then checks the puzzle's tiles and pieces, the points, the player and what was
 * saved. Player.player is static and outlives a game, and the saves live in a file, so the
 * constructor gives every test its own fresh save path and Dispose clears both. Tests that start a
 * second game clear Player.player before calling Play again. The assembly attribute runs the tests
 * one at a time, because the engine objects and the player sit in shared static state.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EventSystems.PointerEventData;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's jobs played as the example plays them: its scene 0, its frames, its commands.
public class Jobs : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each fact, so each test gets a path of its own and does not
    /// see another test's saves.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");

    public Jobs() => Environment.SetEnvironmentVariable("CATS_PLAYERPREFS", prefs);

    public void Dispose()
    {
        // Clearing the static player here keeps this test's player out of the next test.
        Player.player = null;
        File.Delete(prefs);
    }

    // A game whose board and piece kinds are set before its first frame.
    static Game Play(int width = 5, int height = 4, string kind = null, int maxcount = 2)
    {
        // Everything here is set before Begin, so the first frame already sees the board size and
        // the pieces that may be dealt. Play(1, 3, "pair", 1), for example, gives a one-by-three
        // board that can deal at most one pair, while a null kind keeps every kind.
        var game = new Game();
        game.cc.width = width;
        game.cc.height = height;
        game.generator.piece.RemoveAll(p => kind != null && p.name != kind);
        game.generator.piece.ForEach(p => p.maxcount = maxcount);
        game.Begin();
        return game;
    }

    static void Type(Game game, params string[] lines)
    {
        // Run returns false for a line it does not accept, so a mistyped command fails the test
        // here instead of doing nothing.
        foreach (var line in lines) Assert.True(game.Run(line));
    }

    static string Log(Action action)
    {
        // The finally block puts the real console back even when the action throws, so one failing
        // test cannot swallow later output.
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// A tile with filled 0 is free; Filled takes a snapshot that later asserts compare against.
    /// </summary>
    static droparea[] Free(Game game) => game.cc.dropareas.Where(t => t.filled == 0).ToArray();
    static int[] Filled(Game game) => game.cc.dropareas.Select(t => t.filled).ToArray();
    /// <summary>
    /// Child 0 of a piece is its shape, whose children are the cells, so Cells collects the image
    /// of every cell of every piece.
    /// </summary>
    static Transform Shape(Game game, int piece) => game.cc.allTiles[piece].transform.GetChild(0);
    static Image[] Cells(Game game) =>
        game.cc.allTiles.SelectMany((p, i) => Enumerable.Range(0, Shape(game, i).childCount).Select(c => Shape(game, i).GetChild(c).GetComponent<Image>())).ToArray();

    [Fact]
    public void A_new_puzzle_blocks_the_tiles_no_dealt_piece_covers()
    {
        var game = Play();
        var (cc, placed) = (game.cc, game.generator.piecesinpuzzle);
        Assert.Equal(20, cc.dropareas.Count);
        // Tiles are listed row by row: on the default five-by-four board, index 7 is at x 7 % 5 =
        // 2 and y 7 / 5 = 1.
        for (int i = 0; i < 20; i++) Assert.Equal((i % 5, i / 5), (cc.dropareas[i].x, cc.dropareas[i].y));
        Assert.All(cc.dropareas, t => Assert.True(t.filled is 0 or 10));
        // Blocked tiles hold 10, so only the dealt pieces' cells are left free and their sizes add
        // up to the free count.
        Assert.Equal(placed.Sum(p => p.size), Free(game).Length);
        Assert.Equal(placed.Select(p => p.size).OrderByDescending(s => s), placed.Select(p => p.size));
        Assert.All(placed.GroupBy(p => p.name), kind => Assert.InRange(kind.Count(), 1, 2));
        Assert.Equal(placed.Count, cc.allTiles.Count);
        var tray = game.generator.piecelocation.transform.position;
        for (int i = 0; i < placed.Count; i++)
        {
            // The tray holds three pieces to a row, 300 apart, with rows 400 down, so piece 4 sits
            // at tray + (300, -400).
            Assert.Equal(tray + new Vector3(300 * (i % 3), -400 * (i / 3), 0), cc.allTiles[i].transform.position);
            Assert.Equal(placed[i].prefab.GetComponent<dragable>().tiles, placed[i].tiles);
        }
    }

    [Fact]
    public void A_dragged_cell_lifts_its_piece_to_the_front_and_stops_cells_catching_the_pointer()
    {
        var game = Play(kind: "corner");
        var piece = game.cc.allTiles[0];
        Type(game, "drag 0");
        Assert.Same(piece, game.cc.dragging);
        Assert.Same(piece.transform.root, piece.transform.parent);
        // Sorting order 2 draws a piece being dragged over the others, and release sets it back to
        // 1.
        Assert.Equal(2, piece.GetComponent<Canvas>().sortingOrder);
        Assert.All(Cells(game), cell => Assert.False(cell.raycastTarget));
        Type(game, "release");
        Assert.Equal(1, piece.GetComponent<Canvas>().sortingOrder);
        Assert.All(Cells(game), cell => Assert.True(cell.raycastTarget));
    }

    [Fact]
    public void A_right_button_drag_is_refused()
    {
        var game = Play(kind: "dot");
        var piece = game.cc.allTiles[0];
        var cell = Shape(game, 0).GetChild(0).gameObject;
        // Press returns the input as an action, called here directly rather than through a typed
        // line.
        game.Press(cell, InputButton.Right)();
        Assert.Null(game.dragged);
        Assert.Null(game.cc.dragging);
        Assert.Equal(1, piece.GetComponent<Canvas>().sortingOrder);
        Assert.True(cell.GetComponent<Image>().raycastTarget);
    }

    [Fact]
    public void A_piece_dropped_on_free_tiles_fills_them_and_snaps_there()
    {
        var game = Play(kind: "dot");
        var tile = Free(game)[0];
        // The wait lets a frame run after the drop, and the log shows the drop sound being played.
        var log = Log(() => Type(game, "drag 0", $"drop {tile.x} {tile.y}", "wait 1"));
        Assert.Equal(1, tile.filled);
        Assert.Single(Free(game));
        Assert.Same(tile.transform, game.cc.allTiles[0].transform.parent);
        Assert.Equal(tile.transform.position, game.cc.allTiles[0].transform.position);
        Assert.Contains("playing drop", log);
    }

    [Fact]
    public void A_drop_out_of_bounds_or_on_a_full_tile_fills_nothing_and_sends_the_piece_back()
    {
        // Takes a snapshot of the piece's position, its parent and every tile's fill, then expects
        // the refusal message and that snapshot unchanged after the drop.
        void Refused(Game game, int index, string drop, string said)
        {
            var piece = game.cc.allTiles[index].transform;
            var (tray, background, filled) = (piece.position, piece.parent, Filled(game));
            Assert.Contains(said, Log(() => Type(game, $"drag {index}", drop)));
            Assert.Equal(filled, Filled(game));
            Assert.Equal(tray, piece.position);
            Assert.Same(background, piece.parent);
        }
        var upright = Play(1, 3, "pair", 1);  // only an upright pair fits: lying flat it sticks out
        Refused(upright, 0, $"drop 0 {Free(upright)[0].y}", "out of bounds");
        // A second game in the same test needs the static player cleared first, just as Dispose
        // does.
        Player.player = null;
        var dots = Play(kind: "dot");
        var tile = Free(dots)[0];
        Type(dots, "drag 0", $"drop {tile.x} {tile.y}");
        // The first dot has filled the tile, so a second dot dropped on it is refused as full.
        Refused(dots, 1, $"drop {tile.x} {tile.y}", "full!");
    }

    [Fact]
    public void Lifting_a_turned_piece_off_the_board_frees_exactly_its_tiles()
    {
        var game = Play(1, 3, "pair", 1);
        var (free, empty) = (Free(game), Filled(game));
        var drop = $"drop 0 {free[1].y}";
        // Turned upright, the pair covers both free tiles of the column, so both show filled 1.
        Type(game, "drag 0", "turn", drop);
        Assert.All(free, t => Assert.Equal(1, t.filled));
        // A piece can be lifted by a cell (drag) or by its frame (grab); either way every tile
        // goes back to the starting snapshot, and the piece is dropped again before the next lift.
        foreach (var lift in new[] { "drag 0", "grab 0" })
        {
            Type(game, lift);
            Assert.Equal(empty, Filled(game));
            Type(game, "release", "drag 0", drop);
        }
    }

    [Fact]
    public void Each_right_click_turns_the_dragged_piece_a_quarter_about_the_pointer()
    {
        var game = Play(kind: "corner");
        var piece = game.cc.allTiles[0];
        var offsets = piece.GetComponent<dragable>().offsets;
        Type(game, "drag 0");
        for (int k = 1; k <= 4; k++)
        {
            Type(game, "turn");
            // After k turns the shape stands at k * 90 % 360, so the fourth turn comes back to 0,
            // and the piece moves to keep the pointer at offsets[k % 4].
            Assert.Equal(k * 90 % 360, Shape(game, 0).rotation.eulerAngles.z);
            Assert.Equal((Vector3)(game.pointer + offsets[k % 4]), piece.transform.position);
        }
        Type(game, "turn", "release", "turn");
        // Starting from 0 after the four turns, only the turn made while dragging counts: the turn
        // after release leaves the piece at 90.
        Assert.Equal(90, Shape(game, 0).rotation.eulerAngles.z);
    }

    [Fact]
    public void Let_go_on_the_background_a_piece_stays_and_on_nothing_it_goes_back()
    {
        var game = Play(kind: "corner");
        var piece = game.cc.allTiles[0].transform;
        var (tray, background) = (piece.position, piece.parent);
        // Place lets go over the background at that point, and the piece stays there rather than
        // going back to the tray.
        Type(game, "drag 0", "place 123 -45", "wait 1");
        Assert.Equal(new Vector3(123, -45, 0), piece.position);
        Assert.Same(background, piece.parent);
        Type(game, "drag 0", "release");
        Assert.Equal(tray, piece.position);
    }

    [Fact]
    public void A_piece_dragged_by_its_frame_is_placed_or_sent_back_and_a_right_click_on_it_logs()
    {
        var game = Play(kind: "corner");
        var piece = game.cc.allTiles[0];
        var tray = piece.transform.position;
        Type(game, "grab 0");
        Assert.Same(piece, game.cc.dragging);
        Assert.False(piece.GetComponent<Image>().raycastTarget);
        Type(game, "place 123 -45");
        Assert.Equal(new Vector3(123, -45, 0), piece.transform.position);
        Assert.Null(game.cc.dragging);
        Type(game, "grab 0", "release");
        Assert.Equal(tray, piece.transform.position);
        var click = new PointerEventData { button = InputButton.Right };
        // A right click on the frame is sent straight to the handler, which only writes this line.
        Assert.Contains("we should rotate", Log(() => piece.GetComponent<dragable>().OnPointerClick(click)));
    }

    [Fact]
    public void Tiles_are_green_free_red_full_blue_blocked()
    {
        var game = Play(kind: "dot");
        // Blocked tiles (filled 10) show blue and free ones green; a tile that gets filled turns
        // red.
        Assert.All(game.cc.dropareas, t => Assert.Equal(t.filled == 10 ? Color.blue : Color.green, t.GetComponent<Image>().color));
        var tile = Free(game)[0];
        Type(game, "drag 0", $"drop {tile.x} {tile.y}");
        Assert.Equal(Color.red, tile.GetComponent<Image>().color);
    }

    [Fact]
    public void Points_fall_with_each_whole_ten_seconds()
    {
        var game = Play();
        var points = UnityEngine.Object.FindAnyObjectByType<adjustvalue>().text;
        // At 9.5 seconds the points are still 100; the first whole ten seconds drops them to 66
        // and the next to 56.
        Assert.Equal("100", points.text);
        Type(game, "wait 9.5");
        Assert.Equal("100", points.text);
        Type(game, "wait 0.5");
        Assert.Equal("66", points.text);
        Type(game, "wait 10");
        Assert.Equal("56", points.text);
    }

    [Fact]
    public void Filling_the_last_tile_wins_the_points_and_summons_a_new_cat_that_is_saved()
    {
        var game = Play(1, 1, "dot", 1);
        // Waiting ten seconds first brings the points to 66, and the single dot fills the only
        // tile, so the win is worth 66.
        Type(game, "wait 10", "drag 0", "drop 0 0");
        var cc = game.cc;
        Assert.True(cc.victory.activeSelf);
        Assert.Equal(66, Player.player.score);
        Assert.Equal(66, PlayerPrefs.GetInt("score"));
        // The message shows the cat number counted from 1, so "3/ 5" means cat index 2.
        var cat = int.Parse(Regex.Match(cc.victorymessage.text, @"^Summoned New Cat (\d)/ 5$").Groups[1].Value) - 1;
        Assert.Same(cc.cats[cat], cc.victorycat.sprite);
        Assert.Equal(new[] { cat }, Player.player.inventory);
        // The saved cats are five flags with a 1 at each owned index, so cat index 1 gives
        // "01000".
        Assert.Equal("00000".Remove(cat, 1).Insert(cat, "1"), PlayerPrefs.GetString("cats"));
        Type(game, "wait 30");
        // Points stay at 66 after the win, so the clock no longer takes them away.
        Assert.Equal(66, cc.points);
    }

    [Fact]
    public void A_victory_with_every_cat_owned_summons_one_already_owned()
    {
        // All five flags are set, so the summoned cat is one already owned and the inventory stays
        // at five.
        PlayerPrefs.SetString("cats", "11111");
        var game = Play(1, 1, "dot", 1);
        Type(game, "drag 0", "drop 0 0");
        Assert.Matches(@"^Summoned Cat \d/ 5$", game.cc.victorymessage.text);
        Assert.Equal(5, Player.player.inventory.Count);
    }

    [Fact]
    public void Buying_a_cat_charges_200_and_adds_one_not_owned()
    {
        PlayerPrefs.SetInt("score", 250);
        // Only index 2 is missing, so 250 buys cat 3, leaves 50 and sets every flag.
        PlayerPrefs.SetString("cats", "11011");
        var game = Play();
        Type(game, "buy");
        Assert.Equal(50, Player.player.score);
        Assert.Equal(50, PlayerPrefs.GetInt("score"));
        Assert.Equal("11111", PlayerPrefs.GetString("cats"));
        Assert.True(game.cc.boughtcatdisplay.activeSelf);
        Assert.Equal("Cat # 3 / 5", game.cc.boughcattext.text);
        Assert.Same(game.cc.cats[2], game.cc.boughtcatimage.sprite);
    }

    [Fact]
    public void Buying_under_200_does_nothing_and_with_every_cat_owned_shows_the_dog_for_free()
    {
        // 199 is one short of the price, so nothing changes and no cat is shown.
        PlayerPrefs.SetInt("score", 199);
        var game = Play();
        Type(game, "buy");
        Assert.Equal(199, Player.player.score);
        Assert.Empty(Player.player.inventory);
        Assert.False(game.cc.boughtcatdisplay.activeSelf);

        Player.player = null;
        PlayerPrefs.SetInt("score", 500);
        // With every cat owned, buying shows the dog and takes no points.
        PlayerPrefs.SetString("cats", "11111");
        game = Play();
        Type(game, "buy");
        Assert.Equal("Out of Cat! Dog # 1 / 1", game.cc.boughcattext.text);
        Assert.Same(game.cc.dog, game.cc.boughtcatimage.sprite);
        Assert.Equal(500, Player.player.score);
        Assert.Equal(500, PlayerPrefs.GetInt("score"));
    }

    [Fact]
    public void The_collection_lists_the_owned_cats_in_order_and_closing_it_opens_the_menu()
    {
        PlayerPrefs.SetInt("score", 200);
        PlayerPrefs.SetString("cats", "00101");
        var game = Play();
        var cc = game.cc;
        Type(game, "buy", "menu", "cats", "cats");
        Assert.False(cc.menu.activeSelf);
        // The owned indexes are read back from the saves after the buy, and the collection shows
        // them in index order, labelled from 1.
        var owned = PlayerPrefs.GetString("cats").Select((c, i) => (c, i)).Where(p => p.c == '1').Select(p => p.i).ToArray();
        var shown = Enumerable.Range(0, cc.catdisplaycontent.transform.childCount).Select(cc.catdisplaycontent.transform.GetChild);
        Assert.Equal(owned.Select(i => "cat #" + (i + 1)), shown.Select(c => c.gameObject.GetComponentInChildren<TextMeshProUGUI>().text));
        Assert.Equal(owned.Select(i => cc.cats[i]), shown.Select(c => c.GetComponent<Image>().sprite));
        Type(game, "closecats");
        Assert.False(cc.catdisplay.activeSelf);
        Assert.True(cc.menu.activeSelf);
    }

    [Fact]
    public void The_menu_opens_and_closes_and_quit_ends_the_game()
    {
        var game = Play();
        Type(game, "menu");
        Assert.True(game.cc.menu.activeSelf);
        Type(game, "closemenu");
        Assert.False(game.cc.menu.activeSelf);
        Type(game, "quit");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void The_next_puzzle_is_scene_0_anew_and_the_one_player_lives_on()
    {
        PlayerPrefs.SetInt("score", 70);
        // A one-flag string still loads, as cat 0.
        PlayerPrefs.SetString("cats", "1");
        var game = Play(1, 1, "dot", 1);
        var (player, puzzle, song) = (Player.player, game.cc, Player.player.musicplayer.clip);
        Type(game, "again");
        Assert.NotSame(puzzle, game.cc);
        // The new scene is built with its own board, so it has the default 20 tiles even though
        // this game began on a one-by-one board.
        Assert.Equal(20, game.cc.dropareas.Count);
        Assert.NotEmpty(game.cc.allTiles);
        // The player that was there before the load is the only one found afterwards, with its
        // score, cats and song unchanged.
        Assert.Same(player, Assert.Single(UnityEngine.Object.FindObjectsByType<Player>()));
        Assert.Same(player, Player.player);
        Assert.Equal(70, player.score);
        Assert.Equal(new[] { 0 }, player.inventory);
        Assert.Same(song, player.musicplayer.clip);
    }

    [Fact]
    public void The_player_loads_its_saves_plays_one_song_after_another_and_keeps_the_volume()
    {
        PlayerPrefs.SetInt("score", 30);
        // Flags at index 1 and 4 give the inventory [1, 4].
        PlayerPrefs.SetString("cats", "01001");
        PlayerPrefs.SetFloat("volume", .5f);
        var game = Play();
        var player = Player.player;
        Assert.Equal(30, player.score);
        Assert.Equal(new[] { 1, 4 }, player.inventory);
        Assert.Equal(.5f, player.musicplayer.volume);
        Assert.Equal(.25f, player.soundeffectplayer.volume);
        Assert.Equal("30", UnityEngine.Object.FindAnyObjectByType<adjustscore>().text.text);
        for (int i = 0; i < 3; i++)
        {
            var song = player.musicplayer.clip;
            Assert.True(player.musicplayer.isPlaying);
            // Waiting exactly a song's length ends it, and another clip takes its place; this is
            // checked three times running.
            Type(game, "wait " + song.length);
            Assert.NotSame(song, player.musicplayer.clip);
        }
        Type(game, "volume 0.75");
        Assert.Equal(.75f, player.musicplayer.volume);
        Assert.Equal(.75f, PlayerPrefs.GetFloat("volume"));
    }

    [Fact]
    public void The_tutorial_closes_on_its_button_and_at_start_once_a_score_is_saved()
    {
        var game = Play();
        var tutorial = UnityEngine.Object.FindAnyObjectByType<closeonclick>().thingtoclose;
        Assert.True(tutorial.activeSelf);
        Type(game, "close");
        Assert.False(tutorial.activeSelf);

        Player.player = null;
        // With a score saved, the tutorial is found before Begin and is already closed once Begin
        // has run.
        PlayerPrefs.SetInt("score", 1);
        game = new Game();
        tutorial = UnityEngine.Object.FindAnyObjectByType<closeonclick>().thingtoclose;
        game.Begin();
        Assert.False(tutorial.activeSelf);
    }

    [Fact]
    public void The_summoned_cat_follows_the_pointer_where_grabbed_and_turns_about_its_pivot()
    {
        var game = Play(1, 1, "dot", 1);
        Type(game, "drag 0", "drop 0 0", "slide 40 60");
        var picture = game.cc.victorycat.GetComponent<RectTransform>();
        Assert.Equal(new Vector3(40, 60, 0), picture.position);
        Assert.Same(picture.gameObject, game.cc.dragging);
        var drag = picture.GetComponent<DragAndRotate>();
        // Grabbed at (50, 75) with the picture at (40, 60), the grab offset is (-10, -15), so a
        // drag to (150, 175) puts the picture at (140, 160).
        drag.OnBeginDrag(new PointerEventData { position = new Vector2(50, 75) });
        drag.OnDrag(new PointerEventData { position = new Vector2(150, 175) });
        Assert.Equal(new Vector3(140, 160, 0), picture.position);
        Type(game, "spin 90");
        Assert.Equal(90, picture.rotation.eulerAngles.z);
        // Spinning turns the picture about its pivot and leaves its position where it was.
        Assert.Equal(new Vector3(140, 160, 0), picture.position);
    }
}
