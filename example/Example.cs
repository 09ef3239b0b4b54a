/*
 * Drives a ControlScript game from the console without Unity. BuildScene creates the scene objects
 * the component reads and invokes its non-public Start by reflection. Click calls a public button
 * method by name, but only if Buttons lists that name for a currently active panel. Draw turns the
 * grid panel's cell children back into rows of text. Main prints the board, then reads one button
 * name per line, redrawing after an accepted click and otherwise listing the available buttons.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Example
{
    /// <summary>
    /// Each character's position matches the index of the sprite in game.figures, so Draw maps a
    /// cell's sprite back to the character at that position.
    /// </summary>
    public const string FIGURES = ".@RA#X+";

    private static readonly string[] MOVE_BUTTONS = { "UpLeft", "Up", "UpRight", "Left", "Stay", "Right", "DownLeft", "Down", "DownRight", "Teleport", "SafeTeleport" };
    private static readonly string[] END_BUTTONS = { "ResetGame", "Quit" };

    public static void Main()
    {
        ControlScript game = BuildScene();
        Console.Write(Draw(game));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Click(game, line.Trim()))
                Console.Write(Draw(game));
            else
                Console.WriteLine("Buttons: " + string.Join(" ", Buttons(game)));
        }
    }

    public static ControlScript BuildScene()
    {
        ControlScript game = new GameObject("Game").AddComponent<ControlScript>();
        game.cell = UiObject("Cell");
        game.cell.AddComponent<Image>();
        game.gridPanel = UiObject("GridPanel");
        game.buttonPanel = UiObject("ButtonPanel");
        game.endGamePanel = UiObject("EndGamePanel");
        game.figures = new Sprite[FIGURES.Length];
        for (int i = 0; i < FIGURES.Length; i++)
        {
            game.figures[i] = new Sprite();
        }
        game.scoreText = UiObject("ScoreText").AddComponent<Text>();
        game.levelText = UiObject("LevelText").AddComponent<Text>();
        game.telText = UiObject("TelText").AddComponent<Text>();
        // Start is not public, so it is found with NonPublic flags and invoked only after every
        // field above has been assigned.
        typeof(ControlScript).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
        return game;
    }

    private static GameObject UiObject(string name)
    {
        GameObject ui = new GameObject(name);
        ui.AddComponent<RectTransform>();
        return ui;
    }

    public static List<string> Buttons(ControlScript game)
    {
        List<string> names = new List<string>();
        if (game.buttonPanel.activeSelf)
            names.AddRange(MOVE_BUTTONS);
        if (game.endGamePanel.activeSelf)
            names.AddRange(END_BUTTONS);
        return names;
    }

    public static bool Click(ControlScript game, string button)
    {
        if (!Buttons(game).Contains(button))
            return false;
        typeof(ControlScript).GetMethod(button).Invoke(game, null);
        return true;
    }

    public static string Draw(ControlScript game)
    {
        Transform cells = game.gridPanel.transform;
        RectTransform first = (RectTransform)cells.GetChild(0);
        // A cell's anchor span is the fraction of the panel it covers, so its reciprocal is the
        // grid size; for example, a span of 1/39 gives width 39.
        int width = (int)Math.Round(1 / (first.anchorMax.x - first.anchorMin.x));
        int height = (int)Math.Round(1 / (first.anchorMax.y - first.anchorMin.y));
        char[,] board = new char[height, width];
        for (int k = 0; k < cells.childCount; k++)
        {
            RectTransform place = (RectTransform)cells.GetChild(k);
            // anchorMin is the cell's lower-left corner as a fraction of the panel; for example,
            // 20/39 times a width of 39 rounds to column 20, and the rounding absorbs float error.
            int x = (int)Math.Round(place.anchorMin.x * width);
            int y = (int)Math.Round(place.anchorMin.y * height);
            board[y, x] = FIGURES[Array.IndexOf(game.figures, place.gameObject.GetComponent<Image>().sprite)];
        }
        StringBuilder drawn = new StringBuilder();
        // Anchor y grows upward, so rows are emitted from the highest y down, putting y 0 on the
        // last printed row.
        for (int y = height - 1; y >= 0; y--)
        {
            for (int x = 0; x < width; x++)
            {
                drawn.Append(board[y, x]);
            }
            drawn.AppendLine();
        }
        drawn.AppendFormat("Score {0}  Level {1}  Teleports {2}", game.scoreText.text, game.levelText.text, game.telText.text).AppendLine();
        if (game.endGamePanel.activeSelf)
            drawn.AppendLine("Game over");
        return drawn.ToString();
    }
}
