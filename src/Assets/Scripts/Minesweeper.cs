/*
 * Runs a Minesweeper game on a Unity UI canvas. It builds a grid of tile buttons named "XxY",
 * waits for the first click, then places mines away from that click and writes neighbour counts
 * into "Mines Around" text children. ClickedSquare only records a coordinate in clickedSquare;
 * coroutines poll that field, act on it and reset it to (-1,-1). Tiles are always found again by
 * name with GameObject.Find. Cleared squares and mine positions are kept in two lists, and the win
 * check compares their combined size with the board area.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Minesweeper : MonoBehaviour
{
    private GameObject tileOBJ, flagOBJ, minesAroundOBJ, mineOBJ;
    private Transform tileHolder;
    private GameObject menu, game, endScreen;
    /// <summary>
    /// (-1,-1) means no pending click; the coroutines wait until both components are zero or more.
    /// </summary>
    private Vector2Int clickedSquare = new Vector2Int(-1, -1);
    /// <summary>
    /// The game is won once clearedSquares.Count plus placedMines.Count equals width times height.
    /// </summary>
    private List<Vector2Int> clearedSquares = new List<Vector2Int>(), placedMines = new List<Vector2Int>();
    /// <summary>
    /// Grows by 0.1 each timer tick. ClickedSquare also reads it: while it is still zero, clicks
    /// are accepted even though isPlaying is false.
    /// </summary>
    private float timeTaken;
    private bool isPlaying;
    private TextMeshProUGUI infoText, menuDifficulty;
    private int currentDifficulty;
    /// <summary>
    /// Subtracted from the mine count to give the "mines left" figure.
    /// </summary>
    private int flagsPlaced;
    private int tileSize;

    void Start() {
        Application.targetFrameRate = 60;

        tileOBJ = GameObject.Find("TileOBJ");
        flagOBJ = GameObject.Find("FlagOBJ");
        mineOBJ = GameObject.Find("MineOBJ");
        minesAroundOBJ = GameObject.Find("MinesAroundOBJ");

        tileHolder = transform.Find("Game/Tiles");

        endScreen = transform.Find("Game/Game Over Screen").gameObject;
        infoText = transform.Find("Game/Title").GetComponent<TextMeshProUGUI>();

        menu = GameObject.Find("Menu");
        game = GameObject.Find("Game");

        menuDifficulty = GameObject.Find("Difficulty").GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Restarting from the end screen passes true, which skips the menu fade. Otherwise the menu
    /// fades out at once and the game fades in after one second.
    /// </summary>
    public void Play(bool playAgain) {
        if (!playAgain) {
            StartCoroutine(FadeCanvasGroup(menu.GetComponent<CanvasGroup>(), true, 0));
            StartCoroutine(FadeCanvasGroup(game.GetComponent<CanvasGroup>(), false, 1));
        }

        CleanupGame();
        SetupBoard();

        StartCoroutine(WaitForFirstSquareSelection());
    }

    public void Quit() {
        Application.Quit();
    }

    public void ReturnToMenu() {
        // Stops every coroutine on this component, including the timer, the click loop and any
        // fade still running, before the new fades start.
        StopAllCoroutines();
        StartCoroutine(FadeCanvasGroup(game.GetComponent<CanvasGroup>(), true, 0));
        StartCoroutine(FadeCanvasGroup(menu.GetComponent<CanvasGroup>(), false, 1));

        isPlaying = true;
    }

    private void CleanupGame() {
        // Destroy takes effect at the end of the frame, so childCount stays the same during this
        // loop and every old tile is reached. The new tiles share the old names, but name lookups
        // only begin after a click in a later frame.
        for (int i = 0; i < tileHolder.childCount; i++) {
            Destroy(tileHolder.GetChild(i).gameObject);
        }

        timeTaken = flagsPlaced = 0;
        placedMines.Clear();
        clearedSquares.Clear();
        clickedSquare = Vector2Int.one * -1;

        endScreen.SetActive(false);
    }

    public void IncreaseDifficulty() {
        // Cycles Easy → Medium → Hard → Easy and updates the menu label. A value outside 0–2 is
        // left unchanged.
        switch (currentDifficulty) {
            case 0:
                currentDifficulty = 1;
                menuDifficulty.text = "Medium";
            break;
            case 1:
                currentDifficulty = 2;
                menuDifficulty.text = "Hard";
            break;
            case 2:
                currentDifficulty = 0;
                menuDifficulty.text = "Easy";
            break;
            default:
            break;
        }
    }

    public void DecreaseDifficulty() {
        switch (currentDifficulty) {
            case 0:
                currentDifficulty = 2;
                menuDifficulty.text = "Hard";
            break;
            case 1:
                currentDifficulty = 0;
                menuDifficulty.text = "Easy";
            break;
            case 2:
                currentDifficulty = 1;
                menuDifficulty.text = "Medium";
            break;
            default:
            break;
        }
    }

    private void SetupBoard() {
        // Keeps currentDifficulty a valid index into the three-entry size arrays used here and
        // later.
        currentDifficulty = Mathf.Clamp(currentDifficulty, 0, 2);

        tileSize = currentDifficulty.Equals(2) ? 40 : 45;
        tileOBJ.transform.localScale = Vector3.one * tileSize;

        // The boards are 10x8 on easy, 18x14 on medium and 24x20 on hard, all with even sides.
        int boardWidth = new int[] { 10, 18, 24 }[currentDifficulty];
        int boardHeight = new int[] { 8, 14, 20 }[currentDifficulty];

        // The spacing is 2.7% larger than a tile, which leaves a gap. For example, a 45 tile gives
        // a 46.215 spacing.
        float tempBuffSize = tileSize * 1.027f;

        for (int x = 0; x < boardWidth; x++) {
            for (int y = 0; y < boardHeight; y++) {
                GameObject tempTile = Instantiate(tileOBJ, Vector3.zero, Quaternion.identity, tileHolder);
                // This centres the grid, with y going downward. The integer half-width is exact
                // because every side is even. Easy x=0 gives -5*46.215+23.1075 = -207.9675, and
                // x=9 gives +207.9675. The "XxY" name becomes the key for all later lookups.
                tempTile.transform.localPosition = new Vector3(-boardWidth / 2 * tempBuffSize + tempBuffSize / 2 + tempBuffSize * x,
                     boardHeight / 2 * tempBuffSize - tempBuffSize / 2 - tempBuffSize * y, 0);
                tempTile.name = $"{x}x{y}";
            }
        }

        // Places the title 35 units above the top edge of the grid.
        infoText.transform.localPosition = new Vector2( 0, boardHeight * tempBuffSize / 2 + 35);
    }

    private IEnumerator WaitForFirstSquareSelection() {
        // Mines are placed only after the first click, so that click can never hit one.
        yield return new WaitUntil(() => clickedSquare.x > -1 && clickedSquare.y > -1);
        isPlaying = true;
        StartCoroutine(CheckForWinAndUpdateTime());

        Vector2Int randomPos = clickedSquare;

        int tempMineCounter = 0;
        while (tempMineCounter < (currentDifficulty == 0 ? 10 : currentDifficulty == 1 ? 40 : 99)) {
            // Random.Range with ints excludes the maximum, so each coordinate stays on the board.
            // randomPos is a struct copy, so clickedSquare itself is untouched.
            randomPos[0] = UnityEngine.Random.Range(0, new int[] { 10, 18, 24 }[currentDifficulty]);
            randomPos[1] = UnityEngine.Random.Range(0, new int[] { 8, 14, 20 }[currentDifficulty]);

            // This rejects duplicates and anything within Euclidean distance 3.5 of the click. An
            // offset of (3,1) gives 3.16 and is rejected; (3,2) gives 3.61 and is allowed. Every
            // neighbour of the click is therefore at least 2 away from any mine, so the first
            // click always opens a blank area. The loop retries until 10, 40 or 99 mines are
            // placed.
            if (Vector2.Distance(randomPos, clickedSquare) >= 3.5f && !placedMines.Contains(randomPos)) {
                placedMines.Add(randomPos);
                tempMineCounter++;
            }
        }

        // Each mine adds one to the count of every non-mine neighbour. Positions off the board
        // produce names like "-1x0" that match no tile, so they are skipped.
        for (int i = 0; i < placedMines.Count; i++) {
            Vector2Int[] checkPositions = {
                placedMines[i] + new Vector2Int(0, 1),
                placedMines[i] + new Vector2Int(0, -1),
                placedMines[i] + new Vector2Int(1, 0),
                placedMines[i] + new Vector2Int(-1, 0),
                placedMines[i] + new Vector2Int(1, 1),
                placedMines[i] + new Vector2Int(1, -1),
                placedMines[i] + new Vector2Int(-1, 1),
                placedMines[i] + new Vector2Int(-1, -1),
            };

            for (int j = 0; j < checkPositions.Length; j++) {
                GameObject tempObj = GameObject.Find($"{checkPositions[j][0]}x{checkPositions[j][1]}");
                if (tempObj && !placedMines.Contains(checkPositions[j])) {
                    // Creates the counter the first time a tile is reached. The template's text
                    // must parse as an int, because the next line parses it and adds one.
                    if (tempObj.transform.Find("Mines Around") == false) {
                        GameObject tempMinesAroundObj = Instantiate(minesAroundOBJ, Vector3.zero, Quaternion.identity, tempObj.transform);
                        tempMinesAroundObj.name = "Mines Around";
                        tempMinesAroundObj.transform.localPosition = Vector3.zero;
                    }
                    tempObj.transform.Find("Mines Around").GetComponent<TextMeshProUGUI>().text =
                        (int.Parse(tempObj.transform.Find("Mines Around").GetComponent<TextMeshProUGUI>().text) + 1).ToString();                }
            }
        }

        // Reveals the first click, clears the pending click, then hands further input over to
        // WaitForSquareSelection.
        RecursiveClearSquares(clickedSquare);
        clickedSquare = Vector2Int.one * -1;
        StartCoroutine(WaitForSquareSelection());
    }

    private IEnumerator CheckForWinAndUpdateTime() {
        // Easy gives 10*8 = 80 squares, so the game is won once 70 squares are cleared alongside
        // its 10 mines.
        int totalSquares = new int[] { 10, 18, 24 }[currentDifficulty] * new int[] { 8, 14, 20 }[currentDifficulty];

        while (isPlaying) {
            yield return new WaitForSeconds(0.1f);
            timeTaken += 0.1f;
            // Shows mines minus flags and the rounded seconds padded to three digits. For example,
            // 12.3 becomes "012".
            infoText.text = (placedMines.Count - flagsPlaced).ToString() + "           " + Mathf.RoundToInt(timeTaken).ToString("D3");

            if (clearedSquares.Count + placedMines.Count == totalSquares) {
                // GameOver sets isPlaying to false, so this loop ends after the call.
                GameOver(true);
            }
        }
    }

    private IEnumerator WaitForSquareSelection() {
        while (isPlaying) {
            // Also wakes when isPlaying turns false, so the coroutine ends after game over instead
            // of waiting forever.
            yield return new WaitUntil(() => (clickedSquare.x > -1 && clickedSquare.y > -1) || !isPlaying);
            if (!isPlaying) {
                yield break;
            }

            // After a mine hit, clickedSquare is not reset; the loop exits because GameOver
            // cleared isPlaying.
            if (placedMines.Contains(clickedSquare)) {
                GameOver(false);
            }
            else {
                // RecursiveClearSquares returns early on a numbered tile without recolouring it,
                // so the count of the clicked tile is made visible here.
                if (GameObject.Find($"{clickedSquare.x}x{clickedSquare.y}") && GameObject.Find($"{clickedSquare.x}x{clickedSquare.y}").transform.Find("Mines Around")) {
                    GameObject.Find($"{clickedSquare.x}x{clickedSquare.y}").transform.Find("Mines Around").GetComponent<TextMeshProUGUI>().color = new Color(1, 1, 1, 1);
                }

                RecursiveClearSquares(clickedSquare);
                clickedSquare = Vector2Int.one * -1;
            }
        }
    }

    private void GameOver(bool won) {
        isPlaying = false;

        int correctFlags = 0, inCorrectFlags = 0;

        // Copies the colour block from the first tile, so at least one tile must exist. Giving it
        // a white disabled colour keeps the tiles that are disabled now from looking greyed.
        ColorBlock tempDisableCol = tileHolder.GetChild(0).GetComponent<Button>().colors;
        tempDisableCol.disabledColor = new Color(1, 1, 1, 1);
        for (int i = 0; i < tileHolder.childCount; i++) {
            if (tileHolder.GetChild(i).GetComponent<Button>().interactable) {
                tileHolder.GetChild(i).GetComponent<Button>().colors = tempDisableCol;
                tileHolder.GetChild(i).GetComponent<Button>().interactable = false;
            }

            if (tileHolder.GetChild(i).Find("Flag")) {
                // Recovers the grid coordinate by splitting the tile name on 'x'.
                if (placedMines.Contains(new Vector2Int(int.Parse(tileHolder.GetChild(i).name.Split('x')[0]), int.Parse(tileHolder.GetChild(i).name.Split('x')[1])))) {
                    correctFlags++;
                }
                else {
                    inCorrectFlags++;
                }
                Destroy(tileHolder.GetChild(i).Find("Flag").gameObject);
            }
        }

        for (int i = 0; i < placedMines.Count; i++) {
            // Puts a mine marker on every mine tile, whether it was flagged or not.
            GameObject tempMine = Instantiate(mineOBJ, Vector3.zero, Quaternion.identity, GameObject.Find($"{placedMines[i][0]}x{placedMines[i][1]}").transform);
            tempMine.name = "Mine";
            tempMine.transform.localPosition = Vector3.zero;
        }

        // Moves the end screen to the left of the board: half the board width plus 225. Easy gives
        // -(10*46.215/2) - 225 = -456.075.
        endScreen.transform.localPosition = new Vector2( -new int[] { 10, 18, 24 }[currentDifficulty] * (tileSize * 1.027f) / 2 - 225, 0);
        endScreen.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = won ? "You Win!" : "You Lost.";
        endScreen.transform.Find("Body").GetComponent<TextMeshProUGUI>().text =
            $"Correct flags : {correctFlags}\r\nInocorrect flags : {inCorrectFlags}\r\nUnused flags : {placedMines.Count - correctFlags - inCorrectFlags}" +
            $"\r\nTime Taken : {Mathf.RoundToInt(timeTaken)}s\r\nDifficulty : {new string[] { "Easy", "Medium", "Hard"}[currentDifficulty]}";

        endScreen.SetActive(true);
    }

    /// <summary>
    /// Flood fill that stops at squares already cleared and at mines. A numbered tile is recorded
    /// as cleared and ends that branch.
    /// </summary>
    private void RecursiveClearSquares(Vector2Int pos) {
        if (clearedSquares.Contains(pos) || placedMines.Contains(pos)) {
            return;
        }

        GameObject tempTile = GameObject.Find($"{pos[0]}x{pos[1]}");
        if (tempTile) {
            tempTile.GetComponent<Button>().interactable = false;
            // Removing the EventTrigger means this tile no longer raises the pointer events that
            // trigger set up.
            Destroy(tempTile.GetComponent<UnityEngine.EventSystems.EventTrigger>());
            clearedSquares.Add(pos);
            if (tempTile.transform.Find("Mines Around")) {
                return;
            }

            // Only blank tiles reach this point. A blank tile has no mine neighbours, so each of
            // these eight neighbours is either a numbered tile or another blank.
            Vector2Int[] checkPositions = {
                pos + new Vector2Int(0, 1),
                pos + new Vector2Int(0, -1),
                pos + new Vector2Int(1, 0),
                pos + new Vector2Int(-1, 0),
                pos + new Vector2Int(1, 1),
                pos + new Vector2Int(1, -1),
                pos + new Vector2Int(-1, 1),
                pos + new Vector2Int(-1, -1)
            };

            for (int i = 0; i < checkPositions.Length; i++) {
                tempTile = GameObject.Find($"{checkPositions[i][0]}x{checkPositions[i][1]}");
                if (tempTile) {
                    // Numbered neighbours are shown and recorded but not expanded; blank
                    // neighbours recurse. The recursion depth can grow up to the number of
                    // connected blank squares.
                    if (tempTile.transform.Find("Mines Around")) {
                        tempTile.transform.Find("Mines Around").GetComponent<TextMeshProUGUI>().color = new Color(1, 1, 1, 1);
                        tempTile.GetComponent<Button>().interactable = false;
                        Destroy(tempTile.GetComponent<UnityEngine.EventSystems.EventTrigger>());

                        if (!clearedSquares.Contains(checkPositions[i])) {
                            clearedSquares.Add(checkPositions[i]);
                        }
                    }
                    else {
                        RecursiveClearSquares(checkPositions[i]);
                    }
                }
            }
        }
    }

    public void ClickedSquare(GameObject square) {
        // Ignores clicks once a finished game has counted time, but accepts them before the first
        // click, while timeTaken is still zero.
        if (!isPlaying && timeTaken > 0) {
            return;
        }

        // GetMouseButtonDown is true only in the frame the button goes down. A left click on a
        // flagged tile does nothing.
        if (Input.GetMouseButtonDown(0) && !square.transform.Find("Flag")) {
            clickedSquare.x = int.Parse(square.name.Split('x')[0]);
            clickedSquare.y = int.Parse(square.name.Split('x')[1]);
        }
        else if (Input.GetMouseButtonDown(1)) {
            ColorBlock tempDisableCol = square.GetComponent<Button>().colors;

            // A right click toggles a flag and updates flagsPlaced. Unflagging sets a translucent
            // grey disabled colour; flagging sets opaque white.
            if (square.transform.Find("Flag")) {
                Destroy(square.transform.Find("Flag").gameObject);
                    tempDisableCol.disabledColor = new Color(200 / 255f, 200 / 255f, 200 / 255f, 128 / 255f);
                    flagsPlaced--;
            }
            else {
                GameObject tempFlag = Instantiate(flagOBJ, Vector3.zero, Quaternion.identity, square.transform);
                tempFlag.name = "Flag";
                tempFlag.transform.localPosition = Vector3.zero;
                tempDisableCol.disabledColor = new Color(1, 1, 1, 1);
                flagsPlaced++;
            }

            // Flips interactable so that a flagged tile cannot be pressed, and an unflagged one
            // can be pressed again.
            square.GetComponent<Button>().interactable = !square.GetComponent<Button>().interactable;
            square.GetComponent<Button>().colors = tempDisableCol;        
        }
    }

    private IEnumerator FadeCanvasGroup(CanvasGroup cg, bool fadeOut, float delay = 0) {
        yield return new WaitForSeconds(delay);

        // Alpha changes by deltaTime each frame, so a full fade takes about one second.
        float fadeModifier = fadeOut ? -1 : 1;
        // A fading-out group stops taking input at once. A fading-in group only takes input after
        // alpha reaches 1.
        if (fadeOut) {
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }

        while (fadeOut ? cg.alpha > 0 : cg.alpha < 1) {
            cg.alpha += Time.deltaTime * fadeModifier;
            yield return new WaitForEndOfFrame();
        }

        if (fadeOut) {
            yield break;
        }

        cg.interactable = true;
        cg.blocksRaycasts = true;
    }
}
