using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The one manager that the level and the UI register with: it starts and resets games, and
/// reports a game's end on the UI.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    private LevelManager _level;
    private UIManager _ui;
    private int _desiredSize;

    // set by the UI when a game starts
    public bool demoMode;


    /// <summary>
    /// Set in Awake, so both managers find it in their Start.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    public void RegLevel(LevelManager level) { _level = level; }
    public LevelManager GetLevel() { return _level; }
    public void RegUI(UIManager ui) { _ui = ui; }
    public UIManager GetUI() { return _ui; }

    /// <summary>
    /// The next ResetGame makes a square board of this size.
    /// </summary>
    public void SetDesiredSize(int size) { _desiredSize = size; }

    /// <summary>
    /// Removes every buddy while the grid still has its old size, then sets the level up again for
    /// the new size, fills it at random and starts the sim.
    /// </summary>
    public void ResetGame()
    {
        _level.StopSim();
        _level.ClearGrid();
        _level.GridSize = new Vector2Int(_desiredSize, _desiredSize);
        _level.Start();
        _level.GenerateRandomBoard();
        _level.StartSim();
    }

    /// <summary>
    /// Stops the sim and names the winner, or a draw, in the winner's colour: on the announcer
    /// before the next game in demo mode, otherwise on the end screen with the winner's icons
    /// alone shown.
    /// </summary>
    public void OnSimEnd()
    {
        _level.StopSim();
        int winner = _level.GetWinningTeam();
        string message = "Draw!";
        Color colour = Color.white;
        if (winner >= 0)
        {
            message = (winner == 0 ? "Orange" : "Blue") + " wins!";
            colour = _level.TeamColours[winner];
        }

        if (demoMode)
        {
            _ui.PopTeamAnnouncerMessage(message, colour, 3f);
            ResetGame();
            return;
        }

        for (int team = 0; team < _level.TeamColours.Length; team++)
        {
            _ui.TeamIcon(team, team == winner);
        }
        _ui.SetGOMessage(message, colour);
        _ui.OpenEndGame();
    }

    public void GotoTutorial()
    {
        SceneManager.LoadScene("Tutorial");
    }
}
