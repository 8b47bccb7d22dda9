// The host's part, in Unity's place: builds the objects that Minesweeper's Start() looks up, runs the frames,
// turns typed commands into the scene's button and tile clicks, and prints what the screen shows as text.
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Host {
    public readonly Minesweeper minesweeper;
    public readonly Transform canvas;
    private bool quit;

    public Host() {
        // The scene lists are static, so without this reset a second Host (the tests build
        // several) would see the previous host's objects through GameObject.Find.
        PlayerLoop.Reset();
        Application.quitting += () => quit = true;

        GameObject root = new GameObject("Canvas");
        canvas = root.transform;
        minesweeper = root.AddComponent<Minesweeper>();

        Transform menu = Add("Menu", canvas).AddComponent<CanvasGroup>().transform;
        AddText("Difficulty", menu, "Easy");

        CanvasGroup game = Add("Game", canvas).AddComponent<CanvasGroup>();
        // Screen decides what to print from alpha, and Press decides which commands apply from
        // blocksRaycasts, so the game starts out neither shown nor accepting input.
        game.alpha = 0;
        game.interactable = game.blocksRaycasts = false;
        Add("Tiles", game.transform);
        AddText("Title", game.transform, "");
        GameObject endScreen = Add("Game Over Screen", game.transform);
        AddText("Title", endScreen.transform, "");
        AddText("Body", endScreen.transform, "");
        endScreen.SetActive(false);

        GameObject tile = Add("TileOBJ", canvas);
        // Tile treats a disabled button whose disabled alpha is 1 as still covered, so this
        // template starts with an alpha below 1.
        tile.AddComponent<Button>().colors = new ColorBlock { disabledColor = new Color(200 / 255f, 200 / 255f, 200 / 255f, 128 / 255f) };
        tile.AddComponent<EventTrigger>();
        Add("FlagOBJ", canvas);
        Add("MineOBJ", canvas);
        // The number template starts transparent, and Tile prints a digit only once this alpha is
        // above 0.
        AddText("MinesAroundOBJ", canvas, "0").color = new Color(1, 1, 1, 0);

        PlayerLoop.RunFrame();
    }

    public static void Main() {
        Host host = new Host();
        Console.WriteLine(host.Screen());
        string line;
        while (!host.quit && (line = Console.ReadLine()) != null) {
            Console.WriteLine(host.Step(line));
        }
    }

    // Takes one command as the screen shown would, runs 3 seconds of frames, and returns the screen.
    public string Step(string command) {
        if (!Press(command.Split(' ', StringSplitOptions.RemoveEmptyEntries))) {
            return $"'{command}' is not a command of this screen.";
        }
        // The frame count comes from the frame rate: at the default 60 fps, deltaTime is 1/60 and
        // the loop runs 180 frames; at a target of 30 fps it runs 90. Either way, game time moves
        // 3 seconds per command.
        for (int i = 0; i < Mathf.RoundToInt(3 / Time.deltaTime) && !quit; i++) {
            PlayerLoop.RunFrame();
        }
        // An empty reply after a quit goes with Main's loop ending on the same flag.
        return quit ? "" : Screen();
    }

    public string Screen() {
        StringBuilder screen = new StringBuilder();
        if (Group("Menu").alpha > 0) {
            screen.AppendLine(Text("Menu/Difficulty"));
        }
        if (Group("Game").alpha > 0) {
            screen.AppendLine(Text("Game/Title"));
            Transform tiles = canvas.Find("Game/Tiles");
            // Rows end at the first missing "XxY" name, so an 8-row, 10-column board prints 8
            // lines of 10 characters.
            for (int y = 0; tiles.Find($"0x{y}"); y++) {
                for (int x = 0; tiles.Find($"{x}x{y}"); x++) {
                    screen.Append(Tile(tiles.Find($"{x}x{y}")));
                }
                screen.AppendLine();
            }
            if (canvas.Find("Game/Game Over Screen").gameObject.activeSelf) {
                screen.AppendLine(Text("Game/Game Over Screen/Title")).AppendLine(Text("Game/Game Over Screen/Body"));
            }
        }
        return screen.ToString();
    }

    // A tile as one character: '*' a mine, 'F' a flag, '#' covered, else its number where shown, else '.'.
    public static char Tile(Transform tile) {
        Button button = tile.GetComponent<Button>();
        TextMeshProUGUI number = tile.Find("Mines Around")?.GetComponent<TextMeshProUGUI>();
        // Mine and flag children are checked first, so a flagged tile shows 'F' even though its
        // button is still covered.
        if (tile.Find("Mine")) {
            return '*';
        }
        if (tile.Find("Flag")) {
            return 'F';
        }
        if (button.interactable || button.colors.disabledColor.a == 1) {
            return '#';
        }
        // The label's first character is printed, so a count such as "3" gives '3'; an opened tile
        // with no label or a transparent one gives '.'.
        return number && number.color.a > 0 ? number.text[0] : '.';
    }

    private bool Press(string[] words) {
        // When neither group blocks raycasts, every command falls through to default and is
        // refused.
        bool onMenu = Group("Menu").blocksRaycasts;
        bool onGame = Group("Game").blocksRaycasts;
        switch (words.Length > 0 ? words[0] : "") {
            case "play" when onMenu:
                minesweeper.Play(false);
                return true;
            case "harder" when onMenu:
                minesweeper.IncreaseDifficulty();
                return true;
            case "easier" when onMenu:
                minesweeper.DecreaseDifficulty();
                return true;
            case "quit" when onMenu:
                minesweeper.Quit();
                return true;
            case "menu" when onGame:
                minesweeper.ReturnToMenu();
                return true;
            case "again" when onGame && canvas.Find("Game/Game Over Screen").gameObject.activeSelf:
                minesweeper.Play(true);
                return true;
            // The when guard covers both patterns, so each needs exactly two coordinates. They are
            // matched against the tile names as typed, so "click 04 3" finds no tile and is
            // refused through the Transform-to-bool conversion on return.
            case "click" or "flag" when onGame && words.Length == 3:
                Transform tile = canvas.Find($"Game/Tiles/{words[1]}x{words[2]}");
                // The tile's EventTrigger passes the press on to the script while the tile still has it.
                if (tile && tile.GetComponent<EventTrigger>()) {
                    // Button 0 is a click and button 1 a flag. It is set before the call so that
                    // the script's mouse check during the call sees it, and it is cleared at the
                    // end of the next frame.
                    Input.PressMouseButton(words[0] == "click" ? 0 : 1);
                    minesweeper.ClickedSquare(tile.gameObject);
                }
                return tile;
            default:
                return false;
        }
    }

    private static GameObject Add(string name, Transform parent) {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent);
        return obj;
    }

    private static TextMeshProUGUI AddText(string name, Transform parent, string text) {
        TextMeshProUGUI label = Add(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private CanvasGroup Group(string path) => canvas.Find(path).GetComponent<CanvasGroup>();

    private string Text(string path) => canvas.Find(path).GetComponent<TextMeshProUGUI>().text;
}
