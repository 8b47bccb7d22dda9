// Drives the game through the example's scene, as a player does with `dotnet run --project example`.
// The scene is shared, so the tests stay in this one class, which xunit runs a test at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// xunit makes a new instance for each test, so the host field builds a fresh scene per test.
/// </summary>
public class MinesweeperTests {
    /// <summary>
    /// The Easy board: 10 columns by 8 rows, 80 cells.
    /// </summary>
    private static readonly Vector2Int[] easyBoard = (from x in Enumerable.Range(0, 10) from y in Enumerable.Range(0, 8) select new Vector2Int(x, y)).ToArray();
    private static readonly Vector2Int firstClick = new Vector2Int(4, 3);
    private readonly Host host = new Host();

    [Fact]
    public void DifficultyCyclesBothWaysAndSetsTheBoardSize() {
        string[] commands = { "harder", "harder", "harder", "easier", "easier", "easier" };
        // Difficulty wraps both ways, so three steps in either direction return to Easy. Trim
        // drops the newline that Screen appends after the label.
        Assert.Equal(new[] { "Medium", "Hard", "Easy", "Hard", "Medium", "Easy" }, commands.Select(command => host.Step(command).Trim()));

        for (int harder = 0; harder < 3; harder++) {
            Host game = new Host();
            for (int i = 0; i < harder; i++) {
                game.Step("harder");
            }
            string[] rows = game.Step("play").Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // Each difficulty is checked for its row count (8, 14, 20) and its row width (10, 18,
            // 24), with every tile still covered.
            Assert.Equal(new[] { 8, 14, 20 }[harder], rows.Length);
            Assert.All(rows, row => Assert.Equal(new string('#', new[] { 10, 18, 24 }[harder]), row));
        }
    }

    [Fact]
    public void PlayShowsTheGameAndACoveredBoardWithNoMinesYet() {
        host.Step("play");

        CanvasGroup menu = host.canvas.Find("Menu").GetComponent<CanvasGroup>();
        CanvasGroup game = host.canvas.Find("Game").GetComponent<CanvasGroup>();
        Assert.Equal((0f, false, false), (menu.alpha, menu.interactable, menu.blocksRaycasts));
        Assert.Equal((1f, true, true), (game.alpha, game.interactable, game.blocksRaycasts));
        Assert.All(easyBoard, cell => Assert.Equal('#', At(cell)));
        // Mines reads the script's private placedMines list, which is still empty before the first
        // click.
        Assert.Empty(Mines());
    }

    [Fact]
    public void FirstClickPlacesTenMinesAwayFromItAndCountsThem() {
        host.Step("play");
        Click(firstClick);

        List<Vector2Int> mines = Mines();
        Assert.Equal(10, mines.Distinct().Count());
        // A cell 3 columns from (4,3) on the same row, such as (7,3), is too close; (7,5) is about
        // 3.6 away and may hold a mine.
        Assert.All(mines, mine => Assert.True(Vector2.Distance(mine, firstClick) >= 3.5f));
        Assert.Equal('.', At(firstClick));
        // A digit character minus '0' gives its value, for example '3' - '0' = 3, which must equal
        // the number of mines among the cell's neighbours.
        Assert.All(easyBoard.Where(cell => char.IsDigit(At(cell))), cell => Assert.Equal(Around(cell).Count(mines.Contains), At(cell) - '0'));
    }

    [Fact]
    public void FloodOpensBlanksOutToTheirNumbersAndNeverAMine() {
        host.Step("play");
        Click(firstClick);
        List<Vector2Int> mines = Mines();

        // The flood leaves no opened blank next to a covered tile, and every number it reveals
        // borders a blank.
        foreach (Vector2Int cell in easyBoard.Where(cell => At(cell) != '#')) {
            if (At(cell) == '.') {
                Assert.DoesNotContain(Around(cell), next => At(next) == '#');
            }
            else {
                Assert.Contains(Around(cell), next => At(next) == '.');
            }
        }
        int covered = easyBoard.Count(cell => At(cell) == '#');
        // Picks a covered safe tile next to a mine, meaning a number tile, with the most covered
        // safe neighbours. The next assert then shows that clicking a number opens only that one
        // tile and no flood.
        Vector2Int number = easyBoard.Where(cell => At(cell) == '#' && !mines.Contains(cell) && Around(cell).Any(mines.Contains))
            .MaxBy(cell => Around(cell).Count(next => At(next) == '#' && !mines.Contains(next)));
        Click(number);
        Assert.Equal((true, covered - 1), (char.IsDigit(At(number)), easyBoard.Count(cell => At(cell) == '#')));
        Assert.All(mines, mine => Assert.Contains(At(mine), "#*"));
    }

    [Fact]
    public void FlagLowersTheMinesLeftAndBlocksClicksUntilTakenOff() {
        host.Step("play");
        Click(firstClick);
        Vector2Int mine = Mines()[0];
        // Time counts from the first click at 3 seconds per Step, so it reads 3 here and 6 after
        // the flag.
        Assert.Equal(("10", 3), TitleCounters());

        host.Step($"flag {mine.x} {mine.y}");
        Assert.Equal(('F', ("9", 6)), (At(mine), TitleCounters()));
        // Clicking a flagged tile leaves it flagged and the count unchanged.
        Click(mine);
        Assert.Equal(('F', "9"), (At(mine), TitleCounters().minesLeft));
        host.Step($"flag {mine.x} {mine.y}");
        Assert.Equal(('#', "10"), (At(mine), TitleCounters().minesLeft));
    }

    [Fact]
    public void ClickOnAMineLosesShowsTheMinesAndCountsTheFlags() {
        host.Step("play");
        Click(firstClick);
        List<Vector2Int> mines = Mines();
        Vector2Int safe = easyBoard.First(cell => At(cell) == '#' && !mines.Contains(cell));
        host.Step($"flag {mines[0].x} {mines[0].y}");
        host.Step($"flag {safe.x} {safe.y}");
        string screen = Click(mines[1]);

        // One flag is on a mine and one is on a safe tile, leaving 10 - 2 = 8 flags unused. The
        // three Steps after the first click give 9 seconds.
        Assert.Contains("You Lost.\nCorrect flags : 1\r\nInocorrect flags : 1\r\nUnused flags : 8\r\nTime Taken : 9s\r\nDifficulty : Easy", screen);
        Assert.All(easyBoard, cell => Assert.Equal(mines.Contains(cell), At(cell) == '*'));
        Vector2Int covered = easyBoard.First(cell => At(cell) == '#');
        // After a loss, a flag command is still accepted but changes nothing on the screen.
        Assert.Equal(screen, host.Step($"flag {covered.x} {covered.y}"));
    }

    [Fact]
    public void OpeningEveryTileWithoutAMineWins() {
        host.Step("play");
        Click(firstClick);
        // This also clicks cells that are already open, which must not end the game early.
        foreach (Vector2Int cell in easyBoard.Except(Mines())) {
            Click(cell);
        }

        Assert.Contains("You Win!", host.Screen());
    }

    [Fact]
    public void PlayAgainGivesANewCoveredBoardAndRestartsTheTime() {
        host.Step("play");
        Click(firstClick);
        // A second click on the opened tile is harmless; the mine click then ends the game so that
        // "again" is accepted.
        Click(firstClick);
        Click(Mines()[0]);
        host.Step("again");

        Assert.False(host.canvas.Find("Game/Game Over Screen").gameObject.activeSelf);
        Assert.All(easyBoard, cell => Assert.Equal('#', At(cell)));
        Assert.Empty(Mines());
        Click(firstClick);
        // The mine count is back to 10, and the time reads 3 after the new first click, so the
        // clock restarted.
        Assert.Equal(("10", 3), TitleCounters());
    }

    [Fact]
    public void QuitEndsThePlayer() {
        bool quit = false;
        // Application.quitting is static, so the test subscribes its own handler to observe the
        // quit.
        Application.quitting += () => quit = true;

        host.Step("quit");

        Assert.True(quit);
    }

    [Fact]
    public void BackToTheMenuEndsTheGameSoTheNextStartsFresh() {
        host.Step("play");
        Click(firstClick);
        // Entering and leaving the game twice without a click must not carry mines or flags into
        // the next game, which must place exactly 10 mines.
        host.Step("menu");
        host.Step("play");
        host.Step("menu");
        host.Step("play");
        Click(firstClick);
        Click(easyBoard.First(cell => At(cell) == '#' && !Mines().Contains(cell)));

        Assert.Equal(10, Mines().Count);
        Assert.Equal("10", TitleCounters().minesLeft);
        Assert.False(host.canvas.Find("Game/Game Over Screen").gameObject.activeSelf);
    }

    private string Click(Vector2Int cell) => host.Step($"click {cell.x} {cell.y}");

    private char At(Vector2Int cell) => Host.Tile(host.canvas.Find($"Game/Tiles/{cell.x}x{cell.y}"));

    private static IEnumerable<Vector2Int> Around(Vector2Int cell) => easyBoard.Where(next => next != cell && Math.Abs(next.x - cell.x) <= 1 && Math.Abs(next.y - cell.y) <= 1);

    /// <summary>
    /// This reads the private placedMines field through reflection, so it throws if that field is
    /// renamed.
    /// </summary>
    private List<Vector2Int> Mines() => (List<Vector2Int>)typeof(Minesweeper).GetField("placedMines", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.minesweeper);

    /// <summary>
    /// The title holds the mines left and then the seconds, separated by spaces; int.Parse throws
    /// if the second part is not a number.
    /// </summary>
    private (string minesLeft, int seconds) TitleCounters() {
        string[] counters = host.canvas.Find("Game/Title").GetComponent<TextMeshProUGUI>().text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return (counters[0], int.Parse(counters[1]));
    }
}
