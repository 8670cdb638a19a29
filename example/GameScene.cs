// The host's part: builds in code the objects that the game's Unity scene holds, and shows the
// screen as text. The tests build their scene with this class too.
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameScene
{
    public readonly GameManager Game;
    public readonly UIManager UI;
    public readonly LevelManager Level;

    /// <summary>
    /// Starts an empty scene and fills it; the behaviours start on the first frame.
    /// </summary>
    public GameScene()
    {
        Engine.Reset();
        new GameObject("Main Camera").AddComponent<Camera>();
        Game = new GameObject("GameManager").AddComponent<GameManager>();

        UI = new GameObject("UIManager").AddComponent<UIManager>();
        UI.MainMenuScreen = new GameObject("MainMenuScreen");
        UI.NewGameScreen = new GameObject("NewGameScreen");
        UI.EndGameScreen = new GameObject("EndGameScreen");
        UI.TeamAnnouncer = NewText("TeamAnnouncer");
        UI.GOText = NewText("GOText");
        UI.PreTeamIcons = new[] { new GameObject("PreTeamIcon0"), new GameObject("PreTeamIcon1") };
        UI.PostTeamIcons = new[] { new GameObject("PostTeamIcon0"), new GameObject("PostTeamIcon1") };
        UI.HUDScore = new[] { NewText("HUDScore0"), NewText("HUDScore1") };
        UI.HUDRounds = new[] { NewText("HUDRounds0"), NewText("HUDRounds1") };

        Level = new GameObject("LevelManager").AddComponent<LevelManager>();
        Level.GridSize = new Vector2Int(20, 10);
        Level.StepTime = 0.25f;
        Level.MaxSteps = 100;
        Level.TeamColours = new[] { new Color(1f, 0.5f, 0f), new Color(0f, 0.5f, 1f) };
        Level.BgPlate = new GameObject("BgPlate").transform;
        // blank placeholders for the joined-sprite art
        Level.Blobs = new Sprite[255];
        for (int i = 0; i < Level.Blobs.Length; i++)
        {
            Level.Blobs[i] = new Sprite { name = i.ToString() };
        }

        // the BuddyObj prefab: the body on the buddy's object, the blob overlay on a child
        var buddy = new GameObject("Buddy");
        Level.BuddyObj = buddy.AddComponent<BuddyBase>();
        Level.BuddyObj.Body = buddy.AddComponent<SpriteRenderer>();
        var overlay = new GameObject("Blob");
        overlay.transform.parent = buddy.transform;
        Level.BuddyObj.Blob = overlay.AddComponent<SpriteRenderer>();
    }

    private static Text NewText(string name) { return new GameObject(name).AddComponent<Text>(); }

    /// <summary>
    /// What the screen shows: the active screen, the HUD, the announcer while visible, the
    /// game-over text on the end screen, the scene after a LoadScene, and the board, top row
    /// first ('.' empty, 'o' orange, 'b' blue).
    /// </summary>
    public string Show()
    {
        var view = new StringBuilder();
        string screen = UI.MainMenuScreen.activeSelf ? "main menu" : UI.NewGameScreen.activeSelf ? "new game" : UI.EndGameScreen.activeSelf ? "end screen" : "none";
        view.AppendLine("screen: " + screen);
        view.AppendLine($"score: {UI.HUDScore[0].text} / {UI.HUDScore[1].text}   rounds: {UI.HUDRounds[0].text} / {UI.HUDRounds[1].text}");
        if (UI.TeamAnnouncer.color.a > 0f)
        {
            view.AppendLine($"announcer: {UI.TeamAnnouncer.text} {Rgb(UI.TeamAnnouncer.color)}");
        }
        if (UI.EndGameScreen.activeSelf)
        {
            view.AppendLine($"game over: {UI.GOText.text} {Rgb(UI.GOText.color)}");
        }
        if (SceneManager.GetActiveScene().name != null)
        {
            view.AppendLine("scene: " + SceneManager.GetActiveScene().name);
        }
        for (int y = Level.GridSize.y - 1; y >= 0; y--)
        {
            for (int x = 0; x < Level.GridSize.x; x++)
            {
                BuddyBase buddy = Level.FindBuddyAt(x, y);
                view.Append(buddy == null ? '.' : buddy.GetTeam() == 0 ? 'o' : 'b');
            }
            view.AppendLine();
        }
        return view.ToString();
    }

    private static string Rgb(Color colour) { return $"(colour {colour.r}, {colour.g}, {colour.b})"; }
}
