/*
 * Runs ControlScript through Example's helpers with UnityEngine.Random seeded to a fixed value, so
 * that random draws repeat between runs. Layout stages a position by overwriting the game's
 * private prev grid, player coordinates and bot count through reflection, and a button click then
 * makes the game act on that position. Rows, At and Cells read the result back from Draw's text,
 * counting y upward from the bottom row.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

public class GameTests
{
    private const int SEED = 5;

    private static ControlScript NewGame()
    {
        UnityEngine.Random.InitState(SEED);
        return Example.BuildScene();
    }

    private static void Layout(ControlScript game, params (int x, int y, char figure)[] figures)
    {
        // prev is indexed [x, y] and holds indexes into FIGURES, so Array.Clear sets every cell to
        // index 0, the '.' figure, before the listed figures are written.
        byte[,] prev = (byte[,])Field("prev").GetValue(game);
        Array.Clear(prev);
        int bots = 0;
        foreach ((int x, int y, char figure) in figures)
        {
            prev[x, y] = (byte)Example.FIGURES.IndexOf(figure);
            if (figure == '@')
            {
                Field("pX").SetValue(game, x);
                Field("pY").SetValue(game, y);
            }
            if (figure == 'R' || figure == 'A')
                bots++;
        }
        // Only 'R' and 'A' entries are counted; for example, a player, a fire and two robots set
        // bots to 2.
        Field("bots").SetValue(game, bots);
    }

    private static FieldInfo Field(string name)
    {
        return typeof(ControlScript).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
    }

    private static string[] Rows(ControlScript game)
    {
        string[] lines = Example.Draw(game).Split(Environment.NewLine);
        // Draw ends with the score line and possibly "Game over", so only the lines before the
        // first one starting with Score are board rows.
        return lines[..Array.FindIndex(lines, line => line.StartsWith("Score"))];
    }

    private static char At(string[] rows, int x, int y)
    {
        // Rows are printed top row first, so y counts from the end: with 25 rows, y 12 maps to
        // rows[12] and y 0 to rows[24].
        return rows[rows.Length - 1 - y][x];
    }

    private static List<(int, int)> Cells(ControlScript game, char figure)
    {
        string[] rows = Rows(game);
        List<(int, int)> cells = new List<(int, int)>();
        for (int y = 0; y < rows.Length; y++)
        {
            for (int x = 0; x < rows[0].Length; x++)
            {
                if (At(rows, x, y) == figure)
                    cells.Add((x, y));
            }
        }
        return cells;
    }

    private static void TeleportOntoRobot(ControlScript game)
    {
        // Re-seeding replays the two draws the assertions expect Teleport to make, so the robot
        // sits exactly where the player lands; seeding again before the click restarts the
        // sequence for the game.
        UnityEngine.Random.InitState(SEED);
        int x = UnityEngine.Random.Range(0, 39);
        int y = UnityEngine.Random.Range(0, 25);
        UnityEngine.Random.InitState(SEED);
        Layout(game, (19, 12, '@'), (x, y, 'R'));
        Assert.True(Example.Click(game, "Teleport"));
        Assert.Equal(new[] { (x, y) }, Cells(game, 'X'));
    }

    private static void ClearLevelOne(ControlScript game)
    {
        // The only robot stands next to fire on the player's row, and the level-two test expects a
        // single Stay to clear level one with a score of 5.
        Layout(game, (19, 12, '@'), (20, 12, '#'), (21, 12, 'R'));
        Assert.True(Example.Click(game, "Stay"));
    }

    [Fact]
    public void NewGameShowsLevelOne()
    {
        ControlScript game = NewGame();
        string[] rows = Rows(game);
        Assert.Equal(new[] { (19, 12) }, Cells(game, '@'));
        Assert.Equal(2, Cells(game, 'R').Count);
        Assert.Equal(4, Cells(game, 'A').Count);
        // No cell within one step of an 'R', or within two steps of an 'A', may be empty;
        // neighbours outside the 39 by 25 board are skipped.
        foreach ((char figure, int reach) in new[] { ('R', 1), ('A', 2) })
        {
            foreach ((int x, int y) in Cells(game, figure))
            {
                for (int dx = -reach; dx <= reach; dx++)
                {
                    for (int dy = -reach; dy <= reach; dy++)
                    {
                        if (x + dx >= 0 && x + dx < 39 && y + dy >= 0 && y + dy < 25)
                            Assert.NotEqual('.', At(rows, x + dx, y + dy));
                    }
                }
            }
        }
        Assert.Contains("Score 0  Level 1  Teleports 4", Example.Draw(game));
        Assert.True(game.buttonPanel.activeSelf);
        Assert.False(game.endGamePanel.activeSelf);
    }

    [Theory]
    [InlineData("UpLeft", -1, 1)]
    [InlineData("Up", 0, 1)]
    [InlineData("UpRight", 1, 1)]
    [InlineData("Left", -1, 0)]
    [InlineData("Stay", 0, 0)]
    [InlineData("Right", 1, 0)]
    [InlineData("DownLeft", -1, -1)]
    [InlineData("Down", 0, -1)]
    [InlineData("DownRight", 1, -1)]
    public void MoveButtonMovesPlayerAndChasers(string button, int dx, int dy)
    {
        ControlScript game = NewGame();
        // The chasers start far away, so their moves show their step sizes regardless of the
        // button: R at (29, 2) goes to (28, 3) and A at (5, 22) to (7, 20).
        Layout(game, (19, 12, '@'), (29, 2, 'R'), (5, 22, 'A'));
        Assert.True(Example.Click(game, button));
        Assert.Equal(new[] { (19 + dx, 12 + dy) }, Cells(game, '@'));
        Assert.Equal(new[] { (28, 3) }, Cells(game, 'R'));
        Assert.Equal(new[] { (7, 20) }, Cells(game, 'A'));
    }

    [Fact]
    public void MoveThatGetsPlayerCaughtIsRefused()
    {
        ControlScript game = NewGame();
        Layout(game, (19, 12, '@'), (22, 12, 'R'), (5, 22, 'A'));
        Example.Click(game, "Stay");
        string before = Example.Draw(game);
        Assert.True(Example.Click(game, "Right"));
        // Moving right would put the player beside the robot, so the board is expected to be
        // unchanged, while Left still moves the player to (18, 12).
        Assert.Equal(before, Example.Draw(game));
        Example.Click(game, "Left");
        Assert.Equal(new[] { (18, 12) }, Cells(game, '@'));
    }

    [Fact]
    public void TeleportOntoRobotEndsGame()
    {
        ControlScript game = NewGame();
        TeleportOntoRobot(game);
        Assert.Contains("Game over", Example.Draw(game));
        Assert.True(game.endGamePanel.activeSelf);
        Assert.False(game.buttonPanel.activeSelf);
        Assert.False(Example.Click(game, "Up"));
    }

    [Fact]
    public void SafeTeleportTakesOneTeleportAndLandsOnEmptyCell()
    {
        ControlScript game = NewGame();
        string[] before = Rows(game);
        Example.Click(game, "SafeTeleport");
        (int x, int y) = Assert.Single(Cells(game, '@'));
        Assert.Equal('.', At(before, x, y));
        Assert.Contains("Teleports 3", Example.Draw(game));
        for (int i = 0; i < 3; i++)
        {
            Example.Click(game, "SafeTeleport");
        }
        string empty = Example.Draw(game);
        Assert.Contains("Teleports 0", empty);
        Example.Click(game, "SafeTeleport");
        Assert.Equal(empty, Example.Draw(game));
    }

    [Fact]
    public void ClearingLevelStartsNextWithMoreOfBothAndOneMoreTeleport()
    {
        ControlScript game = NewGame();
        ClearLevelOne(game);
        Assert.Contains("Score 5  Level 2  Teleports 5", Example.Draw(game));
        Assert.Equal(new[] { (19, 12) }, Cells(game, '@'));
        Assert.Equal(4, Cells(game, 'R').Count);
        Assert.Equal(8, Cells(game, 'A').Count);
    }

    [Fact]
    public void ResetGameAfterGameOverStartsNewGame()
    {
        ControlScript game = NewGame();
        ClearLevelOne(game);
        TeleportOntoRobot(game);
        Assert.True(Example.Click(game, "ResetGame"));
        Assert.Contains("Score 0  Level 1  Teleports 4", Example.Draw(game));
        Assert.Equal(2, Cells(game, 'R').Count);
        Assert.True(game.buttonPanel.activeSelf);
        Assert.False(game.endGamePanel.activeSelf);
    }

    [Fact]
    public void FiguresThatMeetOrWalkIntoFireBecomeFireAndScore()
    {
        ControlScript game = NewGame();
        // The robot and the 'A' both reach (22, 12) and become fire, adding 15 points; the robot
        // at (0, 0) leaves a bot on the board.
        Layout(game, (19, 12, '@'), (23, 12, 'R'), (23, 13, 'A'), (0, 0, 'R'));
        Example.Click(game, "Stay");
        Assert.Equal(new[] { (22, 12) }, Cells(game, '#'));
        Assert.Contains("Score 15", Example.Draw(game));
        // Here the 'A' walks into fire two cells away and disappears, adding 10 to the running 15.
        Layout(game, (19, 12, '@'), (22, 12, '#'), (24, 12, 'A'), (0, 0, 'R'));
        Example.Click(game, "Stay");
        Assert.Empty(Cells(game, 'A'));
        Assert.Contains("Score 25", Example.Draw(game));
    }

    [Fact]
    public void FireIsPushedOntoRobotButNotIntoFireOrOffBoard()
    {
        ControlScript game = NewGame();
        Layout(game, (19, 12, '@'), (20, 12, '#'), (21, 12, 'R'), (0, 0, 'R'));
        Example.Click(game, "Right");
        Assert.Equal(new[] { (21, 12) }, Cells(game, '#'));
        Assert.Contains("Score 10", Example.Draw(game));
        // Fire cannot be pushed into other fire, or past the right edge at x 38, so after Right
        // and Stay the player is expected to remain on its starting cell.
        Layout(game, (19, 12, '@'), (20, 12, '#'), (21, 12, '#'), (37, 12, 'R'));
        Example.Click(game, "Right");
        Example.Click(game, "Stay");
        Assert.Equal(new[] { (19, 12) }, Cells(game, '@'));
        Layout(game, (37, 12, '@'), (38, 12, '#'), (0, 0, 'R'));
        Example.Click(game, "Right");
        Example.Click(game, "Stay");
        Assert.Equal(new[] { (37, 12) }, Cells(game, '@'));
    }
}
