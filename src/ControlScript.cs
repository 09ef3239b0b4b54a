/*
 * Runs a turn-based chase game on a 39-by-25 grid of UI cells. Robots step one cell toward the
 * player each turn and aliens step twice; they die when they collide with each other or with fire.
 * The board lives in two byte grids of sprite codes: prev holds what is shown, and curr is built
 * for the next turn. UpdateGrids then SwapGrids publish curr and leave an empty grid to build
 * into. Button handlers call Move, MoveTo or a teleport, and each runs the same steps in order:
 * place the player, copy fire, FirstMoves, SecondMoves, AddThreats, redraw, swap.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ControlScript : MonoBehaviour
{
    private const int WIDTH_IN_CELLS = 39;
    private const int HEIGHT_IN_CELLS = 25;

    public const int ROBOTS_PER_LEVEL = 2;
    public const int ALIENS_PER_LEVEL = 4;
    public const int ROBOT_POINTS = 5;
    public const int ALIEN_POINTS = 10;

    /// <summary>
    /// Each sprite code is stored in curr and prev and also indexes figures, so figures needs at
    /// least seven entries.
    /// </summary>
    private const int SPRITE_NONE = 0;
    private const int SPRITE_PLAYER = 1;
    private const int SPRITE_ROBOT = 2;
    private const int SPRITE_ALIEN = 3;
    private const int SPRITE_FIRE = 4;
    private const int SPRITE_DEATH = 5;
    private const int SPRITE_THREAT = 6;

    /// <summary>
    /// A robot threatens only the first 8 offsets of THREAT_SPACES, which are its neighbours. An
    /// alien threatens all 24, out to distance 2, because it moves twice per turn.
    /// </summary>
    private const int ROBOT_THREAT_LOCATIONS = 8;

    private const int ALIEN_THREAT_LOCATIONS = 24;

    public GameObject cell;
    public GameObject gridPanel;
    public GameObject buttonPanel;
    public GameObject endGamePanel;
    public Sprite[] figures;
    public Text scoreText;
    public Text levelText;
    public Text telText;

    /// <summary>
    /// All three grids are indexed [x, y], where x is the column and y is the row; row 0 is drawn
    /// at the bottom.
    /// </summary>
    private GameObject[,] grid;
    /// <summary>
    /// At the start of every turn curr is empty and prev holds the displayed board.
    /// </summary>
    private byte[,] curr;
    private byte[,] prev;
    private RobotObject obj;
    private int pX, pY;
    private int score, level;
    /// <summary>
    /// Number of safe teleports left.
    /// </summary>
    private int tel;
    /// <summary>
    /// Enemies still alive; when it reaches zero the next level starts.
    /// </summary>
    private int bots;

    private int[,] THREAT_SPACES = {{-1, -1}, {0, -1}, {1, -1}, {-1, 0}, {1, 0}, {-1, 1}, {0, 1}, {1, 1},  {-2, -2}, {-2, -1},{-2, 0},{-2, 1},{-2, 2},{-1, -2},{-1, 2},{0, -2},{0, 2},{1, -2},{1, 2},{2, -2},{2, -1},{2, 0},{2, 1},{2, 2}};

    void Start()
    {
        grid = new GameObject[WIDTH_IN_CELLS, HEIGHT_IN_CELLS];
        curr = new byte[WIDTH_IN_CELLS, HEIGHT_IN_CELLS];
        prev = new byte[WIDTH_IN_CELLS, HEIGHT_IN_CELLS];

        for (int i = 0; i < HEIGHT_IN_CELLS; i++)
        {
            for (int j = 0; j < WIDTH_IN_CELLS; j++)
            {
                // Start passes the row as i and the column as j, so BuildCell receives them in
                // that order.
                grid[j, i] = BuildCell(i, j);
            }
        }

        ResetGame();
    }

    void Update()
    {

    }

    private void Move(int dx, int dy)
    {
        int xtemp = pX;
        int ytemp = pY;
        int scoretemp = score;
        int botstemp = bots;
        // Each axis is clamped on its own, so a diagonal move at an edge becomes a straight move.
        if (InXBounds(pX + dx))
            pX += dx;
        if (InYBounds(pY + dy))
            pY += dy;
        // Stepping onto fire pushes that fire one more cell in the same direction. Example: from
        // (5,5) moving right onto fire at (6,5), the fire goes to (7,5). If the pushed fire would
        // leave the board or hit other fire, the player is restored and the turn is skipped with
        // nothing written.
        if (prev[pX, pY] == SPRITE_FIRE)
        {
            if (InBounds(pX + dx, pY + dy) && prev[pX + dx, pY + dy] != SPRITE_FIRE)
            {
                curr[pX + dx, pY + dy] = SPRITE_FIRE;
                curr[pX, pY] = SPRITE_PLAYER;
            }
            else
            {
                pX = xtemp;
                pY = ytemp;
                return;
            }
        }
        else
        {
            curr[pX, pY] = SPRITE_PLAYER;
        }
        CopyFire();
        // If an enemy reaches the player, the turn is rolled back. Position, score and bots are
        // restored, and swapping makes curr the board from before the move again. UpdateGrids then
        // redraws that old board and clears the half-built one, so the player cannot step into
        // capture.
        if (FirstMoves())
        {
            pX = xtemp;
            pY = ytemp;
            score = scoretemp;
            bots = botstemp;
            SwapGrids();
        }
        else if (SecondMoves())
        {
            pX = xtemp;
            pY = ytemp;
            score = scoretemp;
            bots = botstemp;
            SwapGrids();
        }

        // Clearing a level also grants one more safe teleport.
        if (bots == 0)
        {
            level++;
            tel++;
            SetupLevel(level);
        }

        AddThreats();
        UpdateGrids();
        SwapGrids();
    }

    private void MoveTo(int x, int y)
    {
        // The player dies at once when landing on an enemy or on fire. Threat cells are allowed,
        // but the enemies' moves below may still reach the player.
        if (prev[x, y] == SPRITE_ROBOT || prev[x, y] == SPRITE_ALIEN || prev[x, y] == SPRITE_FIRE)
        {
            curr[x, y] = SPRITE_DEATH;
            GameOver();
        }
        else
        {
            curr[x, y] = SPRITE_PLAYER;
            pX = x;
            pY = y;
        }
        CopyFire();
        // Unlike Move, a capture here is not rolled back; it ends the game.
        if (FirstMoves() || SecondMoves())
        {
            curr[x, y] = SPRITE_DEATH;
            GameOver();
        }
        else if (bots == 0)
        {
            level++;
            SetupLevel(level);
        }

        AddThreats();
        UpdateGrids();
        SwapGrids();
    }

    private bool CopyFire()
    {
        for (int i = 0; i < HEIGHT_IN_CELLS; i++)
        {
            for (int j = 0; j < WIDTH_IN_CELLS; j++)
            {
                // The player's cell is skipped so a fire just pushed off it is not copied back
                // under the player.
                if (prev[j, i] == SPRITE_FIRE && curr[j, i] != SPRITE_PLAYER)
                {
                    curr[j, i] = SPRITE_FIRE;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Every robot and alien in prev takes one step toward the player in curr, using the sign of
    /// the difference on each axis. Example: an enemy at (10,4) with the player at (19,12) aims at
    /// (11,5). The row-major scan order decides who arrives first, and later movers collide with
    /// earlier ones. Returns true if any enemy reached the player.
    /// </summary>
    private bool FirstMoves()
    {
        bool retval = false;
        for (int i = 0; i < HEIGHT_IN_CELLS; i++)
        {
            for (int j = 0; j < WIDTH_IN_CELLS; j++)
            {
                if (prev[j, i] == SPRITE_ALIEN || prev[j, i] == SPRITE_ROBOT)
                {
                    int gx = j + ((pX > j) ? 1 : ((pX < j) ? -1 : 0));
                    int gy = i + ((pY > i) ? 1 : ((pY < i) ? -1 : 0));
                    int points = (prev[j, i] != SPRITE_ALIEN) ? ROBOT_POINTS : ALIEN_POINTS;
                    // Fire already sits on this enemy's own cell, either pushed there this turn or
                    // left by a collision earlier in the scan. The enemy dies for double points.
                    if (curr[j, i] == SPRITE_FIRE)
                    {
                        score += 2 * points;
                        bots--;
                    }
                    else if (curr[gx, gy] == SPRITE_NONE || curr[gx, gy] == SPRITE_THREAT)
                    {
                        curr[gx, gy] = prev[j, i];
                    }
                    else if (curr[gx, gy] == SPRITE_PLAYER)
                    {
                        curr[gx, gy] = SPRITE_DEATH;
                        retval = true;
                    }
                    else if (curr[gx, gy] == SPRITE_ROBOT || curr[gx, gy] == SPRITE_ALIEN)
                    {
                        int gpoints = (curr[gx, gy] != SPRITE_ALIEN) ? ROBOT_POINTS : ALIEN_POINTS;
                        curr[gx, gy] = SPRITE_FIRE;
                        score += points + gpoints;
                        bots -= 2;
                    }
                    else if (curr[gx, gy] == SPRITE_FIRE)
                    {
                        score += points;
                        bots--;
                    }
                }
            }
        }
        return retval;
    }

    /// <summary>
    /// Aliens take their second step. They are all lifted out of curr first, so an alien's own
    /// first-step cell does not block another alien. They are then moved in scan order with the
    /// same collision rules as FirstMoves, but with no fire-on-own-cell case.
    /// </summary>
    private bool SecondMoves()
    {
        bool retval = false;
        List<int> tempx = new List<int>();
        List<int> tempy = new List<int>();
        for (int i = 0; i < HEIGHT_IN_CELLS; i++)
        {
            for (int j = 0; j < WIDTH_IN_CELLS; j++)
            {
                if (curr[j, i] == SPRITE_ALIEN)
                {
                    curr[j, i] = SPRITE_NONE;
                    tempx.Add(j);
                    tempy.Add(i);
                }
            }
        }
        for (int i = 0; i < tempx.Count; i++)
        {
            int x = tempx[i];
            int y = tempy[i];
            int gx = x + ((pX > x) ? 1 : ((pX < x) ? -1 : 0));
            int gy = y + ((pY > y) ? 1 : ((pY < y) ? -1 : 0));
            int points = ALIEN_POINTS;
            if (curr[gx, gy] == SPRITE_NONE || curr[gx, gy] == SPRITE_THREAT)
            {
                curr[gx, gy] = SPRITE_ALIEN;
            }
            else if (curr[gx, gy] == SPRITE_PLAYER)
            {
                curr[gx, gy] = SPRITE_DEATH;
                retval = true;
            }
            else if (curr[gx, gy] == SPRITE_ROBOT || curr[gx, gy] == SPRITE_ALIEN)
            {
                int gpoints = (curr[gx, gy] != SPRITE_ALIEN) ? ROBOT_POINTS : ALIEN_POINTS;
                curr[gx, gy] = SPRITE_FIRE;
                score += points + gpoints;
                bots -= 2;
            }
            else if (curr[gx, gy] == SPRITE_FIRE)
            {
                score += points;
                bots--;
            }
        }
        return retval;
    }

    private bool InBounds(int x, int y)
    {
        return InXBounds(x) && InYBounds(y);
    }

    private bool InXBounds(int x)
    {
        return ((x >= 0) && (x < WIDTH_IN_CELLS));
    }

    private bool InYBounds(int y)
    {
        return ((y >= 0) && (y < HEIGHT_IN_CELLS));
    }

    private void SwapGrids()
    {
        byte[,] temp = curr;
        curr = prev;
        prev = temp;
    }

    private void UpdateGrids()
    {
        for (int i = 0; i < HEIGHT_IN_CELLS; i++)
        {
            for (int j = 0; j < WIDTH_IN_CELLS; j++)
            {
                grid[j, i].GetComponent<Image>().sprite = figures[curr[j, i]];
                // Clearing prev here is what leaves curr empty after the following SwapGrids.
                prev[j, i] = SPRITE_NONE;
            }
        }
        scoreText.text = string.Format("{0}", score);
        levelText.text = string.Format("{0}", level);
        telText.text = string.Format("{0}", tel);
    }

    /// <summary>
    /// Marks cells an enemy could reach next turn as threats, but only on empty cells, so figures,
    /// fire and the player are never overwritten. Non-enemy cells keep threatsPerFigure at -1 and
    /// skip the loop.
    /// </summary>
    private void AddThreats()
    {
        for (int i = 0; i < HEIGHT_IN_CELLS; i++)
        {
            for (int j = 0; j < WIDTH_IN_CELLS; j++)
            {
                int threatsPerFigure = -1;
                if (curr[j,i] == SPRITE_ROBOT)
                {
                    threatsPerFigure = ROBOT_THREAT_LOCATIONS;
                }
                else if (curr[j, i] == SPRITE_ALIEN)
                {
                    threatsPerFigure = ALIEN_THREAT_LOCATIONS;
                }
                for (int k = 0; k < threatsPerFigure; k++)
                {
                    int tx = j + THREAT_SPACES[k,0];
                    int ty = i + THREAT_SPACES[k, 1];
                    if (InBounds(tx, ty) && curr[tx, ty] == SPRITE_NONE)
                    {
                        curr[tx, ty] = SPRITE_THREAT;
                    }
                }
            }
        }
    }

    public void UpLeft()
    {
        Move(-1, 1);
    }

    public void Up()
    {
        Move(0, 1);
    }

    public void UpRight()
    {
        Move(1, 1);
    }

    public void Left()
    {
        Move(-1, 0);
    }

    public void Right()
    {
        Move(1, 0);
    }

    public void Stay()
    {
        Move(0, 0);
    }

    public void Teleport()
    {
        int randx = UnityEngine.Random.Range(0, WIDTH_IN_CELLS);
        int randy = UnityEngine.Random.Range(0, HEIGHT_IN_CELLS);
        MoveTo(randx, randy);
    }

    /// <summary>
    /// Picks the rand-th cell that is empty in prev, scanning row-major and wrapping around. Threat
    /// cells are not empty, so threatened squares are avoided. Example: with rand 3 and empty cells
    /// at indices 0, 1 and 5, the count reaches 3 at index 5, giving (5,0).
    /// </summary>
    public void SafeTeleport()
    {
        if (tel == 0)
            return;
        tel--;
        int rand = UnityEngine.Random.Range(0, (HEIGHT_IN_CELLS * WIDTH_IN_CELLS));
        int i = 0;
        int j = 0;
        int x = 0, y = 0;
        // x and y keep the coordinates of the last cell scanned, which is the one that made i
        // reach rand.
        while (i < rand)
        {
            x = j % WIDTH_IN_CELLS;
            y = j / WIDTH_IN_CELLS;
            if (prev[x, y] == SPRITE_NONE)
                i++;
            j = (j + 1) % (HEIGHT_IN_CELLS * WIDTH_IN_CELLS);
        }
        if (i == 0)
            GameOver();
        else
            MoveTo(x, y);
    }

    public void DownLeft()
    {
        Move(-1, -1);
    }

    public void Down()
    {
        Move(0, -1);
    }

    public void DownRight()
    {
        Move(1, -1);
    }

    private GameObject BuildCell(int i, int j)
    {
        GameObject gcell = Instantiate(cell);
        gcell.transform.SetParent(gridPanel.transform, false);
        gcell.name = "Cell" + i + "-" + j;
        float width = 1f / WIDTH_IN_CELLS;
        float height = 1f / HEIGHT_IN_CELLS;

        // Anchors are fractions of the panel, so cells stretch with it. Column j spans j/39 to
        // (j+1)/39 horizontally, and row i does the same over 25 rows vertically.
        gcell.GetComponent<RectTransform>().anchorMin = new Vector2(j * width, i * height);
        gcell.GetComponent<RectTransform>().anchorMax = new Vector2((j + 1) * width, (i + 1) * height);


        // Tints alternate cells to draw a checkerboard.
        if ((i + j) % 2 == 0)
        {
            gcell.GetComponent<Image>().color = new Color(0.75f, 0.75f, 1f);
        }

        return gcell;
    }

    public void ResetGame()
    {
        endGamePanel.SetActive(false);
        buttonPanel.SetActive(true);
        score = 0;
        level = 1;
        // The game starts with four safe teleports, and SetupLevel replaces bots with the level's
        // enemy count.
        tel = 4;
        bots = 0;
        SetupLevel(1);
        AddThreats();
        UpdateGrids();
        SwapGrids();
    }

    public void Quit()
    {
        Application.Quit();
    }

    private void GameOver()
    {
        buttonPanel.SetActive(false);
        endGamePanel.SetActive(true);
    }

    /// <summary>
    /// Clears curr, puts the player at the centre and places enemies randomly on empty cells,
    /// retrying on clashes. Levels at or below zero load the fixed test layout instead.
    /// </summary>
    private void SetupLevel(int l)
    {
        ClearCurrent();
        pX = 19;
        pY = 12;
        curr[pX, pY] = SPRITE_PLAYER;
        if (l <= 0)
        {
            TestLevel(l);
            return;
        }
        for (int i = 0; i < NumRobotsInLevel(l); i++)
        {
            bool set = false;
            while (!set)
            {
                // The offsets are 2..18 in x and 2..11 in y with a random sign, so robots start at
                // least two cells away on both axes. They always land inside the board: x ends up
                // in 1..37 and y in 1..23.
                int tempx = UnityEngine.Random.Range(2, 19);
                int tempy = UnityEngine.Random.Range(2, 12);
                int right = 2 * UnityEngine.Random.Range(0, 2) - 1;
                int up = 2 * UnityEngine.Random.Range(0, 2) - 1;
                tempx = pX + tempx * right;
                tempy = pY + tempy * up;
                if (curr[tempx, tempy] == SPRITE_NONE)
                {
                    curr[tempx, tempy] = SPRITE_ROBOT;
                    set = true;
                }
            }
        }
        for (int i = 0; i < NumAliensInLevel(l); i++)
        {
            bool set = false;
            while (!set)
            {
                // Aliens start at least three cells away on both axes, since they move twice per
                // turn.
                int tempx = UnityEngine.Random.Range(3, 19);
                int tempy = UnityEngine.Random.Range(3, 12);
                int right = 2 * UnityEngine.Random.Range(0, 2) - 1;
                int up = 2 * UnityEngine.Random.Range(0, 2) - 1;
                tempx = pX + tempx * right;
                tempy = pY + tempy * up;
                if (curr[tempx, tempy] == SPRITE_NONE)
                {
                    curr[tempx, tempy] = SPRITE_ALIEN;
                    set = true;
                }
            }
        }
        level = l;
        // Each level has 6 enemies per level number; for example, level 3 has 6 robots and 12
        // aliens, 18 in all.
        bots = NumRobotsInLevel(level) + NumAliensInLevel(level);
    }

    private void ClearCurrent()
    {
        for (int i = 0; i < HEIGHT_IN_CELLS; i++)
        {
            for (int j = 0; j < WIDTH_IN_CELLS; j++)
            {
                curr[j, i] = SPRITE_NONE;
            }
        }
    }

    private int NumRobotsInLevel(int level)
    {
        return ROBOTS_PER_LEVEL * level;
    }

    private int NumAliensInLevel(int level)
    {
        return ALIENS_PER_LEVEL * level;
    }

    /// <summary>
    /// Fixed layout: two fires to the player's left and one robot at the left edge of the same row,
    /// with bots set to 1.
    /// </summary>
    private void TestLevel(int l)
    {
        curr[pX - 2, pY] = SPRITE_FIRE;
        curr[pX - 3, pY] = SPRITE_FIRE;
        curr[0, pY] = SPRITE_ROBOT;
        bots = 1;
        level = l;
    }
}

public class RobotObject
{
    public int x;
    public int y;
    public int type;
}
