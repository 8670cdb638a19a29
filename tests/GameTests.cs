using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps one running scene, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs, started through the UIManager calls the scene's buttons make, and the rules they rest
/// on, in the example's scene with frames run by the stand-in's loop.
/// </summary>
public class GameTests
{
    /// <summary>
    /// This is the example's frame length, so Run(0.25f) gives 15 frames, Run(0.2f) gives 12 and
    /// Run(0.3f) gives 18.
    /// </summary>
    private const float FrameTime = 1f / 60f;
    private readonly GameScene _scene = new GameScene();
    private LevelManager Level => _scene.Level;
    private UIManager UI => _scene.UI;

    public GameTests()
    {
        Engine.RunFrame(FrameTime);
    }

    private static void Run(float seconds)
    {
        // The count is rounded, so a time that is not a whole number of frames goes to the nearest
        // frame.
        for (int frame = 0; frame < System.Math.Round(seconds / FrameTime); frame++)
        {
            Engine.RunFrame(FrameTime);
        }
    }

    /// <summary>Empties the board and places buddies (x, y, team) as GenerateRandomBoard does.</summary>
    private void SetBoard(params (int x, int y, int team)[] buddies)
    {
        Level.ClearGrid();
        foreach (var (x, y, team) in buddies)
        {
            Level.ClaimGridPos(x, y);
            Level.PlaceBuddy(x, y, team);
        }
    }

    /// <summary>The living buddies as "o(x,y)" and "b(x,y)", by x then y.</summary>
    private string Living()
    {
        var cells = new List<string>();
        // Cells are listed x first, then y, so two boards are equal only if the same cells hold
        // the same teams.
        for (int x = 0; x < Level.GridSize.x; x++)
        {
            for (int y = 0; y < Level.GridSize.y; y++)
            {
                BuddyBase buddy = Level.FindBuddyAt(x, y);
                if (buddy != null)
                {
                    cells.Add((buddy.GetTeam() == 0 ? "o" : "b") + $"({x},{y})");
                }
            }
        }
        return string.Join(" ", cells);
    }

    private static (float, float, float) Xyz(Vector3 v)
    {
        return (v.x, v.y, v.z);
    }

    private string Screens()
    {
        return $"{UI.MainMenuScreen.activeSelf} {UI.NewGameScreen.activeSelf} {UI.EndGameScreen.activeSelf}";
    }

    /// <summary>
    /// The tests use these 2x2 one-team blocks as a board that stops changing.
    /// </summary>
    private static (int, int, int)[] Block(int x, int y, int team)
    {
        return new[] { (x, y, team), (x + 1, y, team), (x, y + 1, team), (x + 1, y + 1, team) };
    }

    [Fact]
    public void StartUpRegistersOpensTheMenuAndFitsCameraAndPlateToTheGrid()
    {
        Assert.Equal("True False False", Screens());
        Assert.Same(Level, _scene.Game.GetLevel());
        Assert.Same(UI, _scene.Game.GetUI());
        // The camera is centred on the 20x10 grid at ((20-1)/2, (10-1)/2) = (9.5, 4.5) and seen
        // from z -10. Its orthographic size is half the height, 10/2 = 5, and the plate is scaled
        // to the grid.
        Assert.Equal((9.5f, 4.5f, -10f), Xyz(Camera.main.transform.position));
        Assert.Equal(5f, Camera.main.orthographicSize);
        Assert.Equal((20f, 10f, 1f), Xyz(Level.BgPlate.localScale));
    }

    [Fact]
    public void EachScreenShowsAlone()
    {
        UI.OpenNewGame();
        Assert.Equal("False True False", Screens());
        UI.OpenEndGame();
        Assert.Equal("False False True", Screens());
        UI.OpenMainMenu();
        Assert.Equal("True False False", Screens());
    }

    [Fact]
    public void StartGameFillsA25BoardThatStepsEveryStepTimeAndShowsTheHud()
    {
        UI.OpenNewGame();
        UI.StartGame();
        // A 25x25 board gives (25-1)/2 = 12 for both camera coordinates and a size of 25/2 = 12.5.
        Assert.Equal((12f, 12f, -10f), Xyz(Camera.main.transform.position));
        Assert.Equal(12.5f, Camera.main.orthographicSize);
        Assert.Equal((25f, 25f, 1f), Xyz(Level.BgPlate.localScale));
        string board = Living();
        Assert.Equal(new Vector2Int(25, 25), Level.GridSize);

        // Cells 0 to 624 are scanned with i/25 as x and i%25 as y until the first living buddy is
        // found.
        BuddyBase buddy = Enumerable.Range(0, 625).Select(i => Level.FindBuddyAt(i / 25, i % 25)).First(b => b != null);
        Color colour = Level.TeamColours[buddy.GetTeam()];
        Assert.Equal(colour, buddy.Body.color);
        Assert.Equal(colour, buddy.Blob.color);
        // Each placed buddy must own its renderers, which depends on Instantiate pointing the
        // copy's fields at the copy's parts.
        Assert.NotSame(Level.BuddyObj.Body, buddy.Body);
        Assert.NotSame(Level.BuddyObj.Blob, buddy.Blob);

        // At 12 frames, 0.2 s is still under the 0.25 s StepTime, so nothing has changed. Six
        // frames more reach 0.3 s, which is exactly one step.
        Run(0.2f);
        Assert.Equal(board, Living());
        Run(0.1f);
        Assert.NotEqual(board, Living());
        // After that one step, the HUD scores equal the team counts of the board as it stood
        // before the step.
        Assert.Equal(board.Split(' ').Count(c => c[0] == 'o').ToString(), UI.HUDScore[0].text);
        Assert.Equal(board.Split(' ').Count(c => c[0] == 'b').ToString(), UI.HUDScore[1].text);
        Assert.Equal("1/100", UI.HUDRounds[0].text);
        Assert.Equal("1/100", UI.HUDRounds[1].text);

        // Starting again while a game runs resets the step count and fills a new board.
        UI.StartGame();
        Assert.Equal(0, Level.GetStepCount());
        Assert.NotEqual(board, Living());
    }

    [Fact]
    public void LifeWithTeamsAppliesEachTickTogether()
    {
        // A blinker: the middle lives on with 2, the ends die with 1, and births need exactly 3.
        SetBoard((5, 4, 0), (5, 5, 0), (5, 6, 0));
        // Step is called directly, without frames, so the sim's timer plays no part.
        Level.Step();
        Assert.Equal("o(4,5) o(5,5) o(6,5)", Living());

        // A plus: the centre dies with 4, the arms live on with 3, the corners are born.
        SetBoard((5, 5, 0), (4, 5, 0), (6, 5, 0), (5, 4, 0), (5, 6, 0));
        Level.Step();
        Assert.Equal("o(4,4) o(4,5) o(4,6) o(5,4) o(5,6) o(6,4) o(6,5) o(6,6)", Living());

        // An orange between two blues dies with 2, outnumbered in its block; births go blue.
        SetBoard((4, 5, 1), (5, 5, 0), (6, 5, 1));
        Level.Step();
        // (5,4) and (5,6) each touch three buddies, two blue and one orange, so blue has the
        // majority.
        Assert.Equal("b(5,4) b(5,6)", Living());
    }

    [Fact]
    public void EachSameTeamNeighbourSetShowsItsOwnBlobInTheSummariesOrder()
    {
        // This is the ring around (5,5), clockwise from top-left. Index 0 is (-1,+1), 3 is right,
        // 5 is below and 7 is left, with y pointing up.
        int[] dx = { -1, 0, 1, 1, 1, 0, -1, -1 };
        int[] dy = { 1, 1, 1, 0, -1, -1, -1, 0 };
        // The key lists the indices of the set bits, so mask 5 gives "02".
        string Key(int mask) => string.Concat(Enumerable.Range(0, 8).Where(i => (mask >> i & 1) == 1));
        // The rank is the key's place among all keys with the same number of digits, in ordinal
        // order.
        int Rank(int mask) => Enumerable.Range(0, 256).Select(Key).Where(k => k.Length == Key(mask).Length)
            .OrderBy(k => k, System.StringComparer.Ordinal).ToList().IndexOf(Key(mask));
        // These are the first sprite indices for 1 to 4 links: 8 singles, then C(8,2) = 28 pairs,
        // so 8 + 28 = 36, then 56 triples, so 36 + 56 = 92. Masks with more than 4 links count
        // down from 254 by the complement's rank. Mask 255 gives 254, and a 7-link mask lies in
        // 246 to 253.
        int[] countingUp = { 0, 0, 8, 36, 92 };
        int[] countingDown = { 0, 0, 0, 0, 0, 217, 245, 253, 254 };

        for (int mask = 0; mask < 256; mask++)
        {
            // same-team neighbours in the set, the other team on the rest of the ring
            var buddies = Enumerable.Range(0, 8).Select(i => (5 + dx[i], 5 + dy[i], (mask >> i & 1) == 1 ? 0 : 1)).ToList();
            buddies.Add((5, 5, 0));
            SetBoard(buddies.ToArray());

            int links = Key(mask).Length;
            // The sprite is read right after placement, with no step in between.
            Sprite blob = Level.FindBuddyAt(5, 5).Blob.sprite;
            if (links == 0)
            {
                Assert.Null(blob);
                continue;
            }
            int expected = links <= 4 ? countingUp[links] + Rank(mask) : countingDown[links] - (links == 8 ? 0 : Rank(255 - mask));
            Assert.Equal($"{Key(mask)}: {expected}", $"{Key(mask)}: {blob.name}");
        }
    }

    [Fact]
    public void TheGameEndsAfterMaxStepsOnAWipeOutOrAStallNamingTheWinner()
    {
        // A game is started first and then given the test's MaxSteps and board. 0.3 s then runs
        // exactly one step.
        void EndAfterOneStep(int maxSteps, (int, int, int)[] board, string message, Color colour)
        {
            UI.OpenNewGame();
            UI.StartGame();
            Level.MaxSteps = maxSteps;
            SetBoard(board);
            Run(0.3f);
            Assert.Equal("False False True", Screens());
            Assert.Equal(message, UI.GOText.text);
            Assert.Equal(colour, UI.GOText.color);
            bool orange = message == "Orange wins!", blue = message == "Blue wins!";
            // Both icons of a team show only for the winner. A draw hides all four.
            Assert.Equal($"{orange} {orange} {blue} {blue}", $"{UI.PreTeamIcons[0].activeSelf} {UI.PostTeamIcons[0].activeSelf} {UI.PreTeamIcons[1].activeSelf} {UI.PostTeamIcons[1].activeSelf}");
            string board2 = Living();
            Run(1f);
            // After the end, a further second leaves the board as it was, because the sim has
            // stopped.
            Assert.Equal(board2, Living());
        }

        // Each team keeps three buddies after one step, so the first call ends at MaxSteps 1 with
        // equal teams. The orange-only board ends with no blue left, and the block boards end when
        // nothing changes, 4 orange against 8 blue.
        var blinkers = new[] { (5, 4, 0), (5, 5, 0), (5, 6, 0), (15, 4, 1), (15, 5, 1), (15, 6, 1) };
        EndAfterOneStep(1, blinkers, "Draw!", Color.white);
        EndAfterOneStep(100, blinkers.Take(3).ToArray(), "Orange wins!", Level.TeamColours[0]);
        EndAfterOneStep(100, Block(2, 2, 0).Concat(Block(10, 10, 1)).Concat(Block(20, 20, 1)).ToArray(), "Blue wins!", Level.TeamColours[1]);
    }

    [Fact]
    public void DemoAnnouncesEachResultAndStartsTheNextGame()
    {
        // Demo mode starts without OpenNewGame, and the main menu stays open.
        UI.StartGame(true);
        // a stall that orange wins, 8 to 4
        SetBoard(Block(2, 2, 0).Concat(Block(10, 10, 0)).Concat(Block(20, 20, 1)).ToArray());
        Run(0.3f);
        Assert.Equal("Orange wins!", UI.TeamAnnouncer.text);
        Assert.Equal("True False False", Screens());
        // The stall has ended, and OnSimEnd in demo mode has already reset and restarted the game.
        Assert.Equal(0, Level.GetStepCount());
        Assert.NotEqual("", Living());
        Run(0.25f);
        Assert.Equal(1, Level.GetStepCount());
    }

    [Fact]
    public void TheAnnouncerFadesInHoldsAndFadesOutOrStaysForNoDisplayTime()
    {
        Color colour = Level.TeamColours[1];
        // By 0.1 s the message is fading in, by 0.6 s it is fully shown, by 1.4 s it is fading
        // out, and by 1.9 s it is gone.
        UI.PopTeamAnnouncerMessage("Blue wins!", colour, 1f);
        Run(0.1f);
        Assert.Equal("Blue wins!", UI.TeamAnnouncer.text);
        Assert.InRange(UI.TeamAnnouncer.color.a, 0.01f, 0.99f);
        Run(0.5f);
        Assert.Equal(1f, UI.TeamAnnouncer.color.a);
        Run(0.8f);
        Assert.InRange(UI.TeamAnnouncer.color.a, 0.01f, 0.99f);
        Run(0.5f);
        Assert.Equal(0f, UI.TeamAnnouncer.color.a);

        // a new message replaces one still showing; a displayTime of 0 keeps it shown
        UI.PopTeamAnnouncerMessage("First", colour, 0.5f);
        Run(0.1f);
        // Even after 3 s the second message is still fully shown, with no trace of the first.
        UI.PopTeamAnnouncerMessage("Second", colour, 0f);
        Run(3f);
        Assert.Equal("Second", UI.TeamAnnouncer.text);
        Assert.Equal(1f, UI.TeamAnnouncer.color.a);
    }

    [Fact]
    public void TutorialAsksForTheTutorialScene()
    {
        UI.StartTutorial();
        Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        UI.Quit();
        Assert.True(Engine.QuitRequested);
    }
}
