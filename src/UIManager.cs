/*
 * Switches between three canvas screens, fades team announcements in and out, and writes score and
 * round text into two mirrored HUD views. On Start it takes the GameManager singleton, passes
 * itself to the manager's RegUI and shows the main menu. Starting a game, the tutorial and level
 * data all go through the manager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIManager : MonoBehaviour {
    
    GameManager _gm;

    public GameObject MainMenuScreen;               //Canvas Screen.
    public GameObject NewGameScreen;
    public GameObject EndGameScreen;

    public Text TeamAnnouncer;
    public Text GOText;

    public GameObject[] PreTeamIcons;                //Icons in pre-game screen
    public GameObject[] PostTeamIcons;               //Icons in post-game screen
    public Text[] HUDScore;                         //player[0]/player[1] views
    public Text[] HUDRounds;
     

	void Start () {
        // _gm is only set here, so StartGame, StartTutorial and UpdateRounds would throw if called
        // before Start runs.
        _gm = GameManager.Instance;
        _gm.RegUI(this);
        OpenMainMenu();
	}
	

	void Update () {
	}

    public void OpenNewGame() {
        MainMenuScreen.SetActive(false);
        EndGameScreen.SetActive(false);
        NewGameScreen.SetActive(true);
    }

    public void OpenMainMenu() {
        NewGameScreen.SetActive(false);
        EndGameScreen.SetActive(false);
        MainMenuScreen.SetActive(true);
    }

    public void OpenEndGame() {
        NewGameScreen.SetActive(false);
        MainMenuScreen.SetActive(false);
        EndGameScreen.SetActive(true);
    }

    public void StartGame(bool demoMode = false) {
        _gm.demoMode = demoMode;

         _gm.SetDesiredSize(25);
        _gm.ResetGame();
    }

    public void StartTutorial() {
        _gm.GotoTutorial();
    }

    /***************************************************
     * Announce New Team.                              *
     ***************************************************/

    /* Fade in a message on the announcer text.
     */
     public void PopTeamAnnouncerMessage(string message, Color colour, float displayTime) {
        // Stopping every coroutine on this component cancels any fade still running, so a new
        // message never competes with an older one for TeamAnnouncer's colour.
        StopAllCoroutines();
        StartCoroutine(DisplayAnnouncement(message, colour, displayTime));
    }
    
    /***************************************************
     *  Game Over Message                              *
     ***************************************************/

    public void SetGOMessage(string message, Color colour) {       
        GOText.text = message;
        GOText.color = colour;
    }

    /***************************************************
     * EXIT GAME.                                      *
     ***************************************************/

    public void Quit() {
        Application.Quit();
    }


    IEnumerator DisplayAnnouncement(string message, Color colour, float displayTime) {
        Color aColour = colour;
        aColour.a = 0.0f;
        TeamAnnouncer.color = aColour;
        TeamAnnouncer.text = message;
        
        // MoveTowards clamps at 1, so the loop ends exactly on full opacity; at 5 per second the
        // fade-in takes about 0.2 s, about 12 frames at 60 fps.
        do {
            aColour.a = Mathf.MoveTowards(aColour.a, 1.0f, 5.0f * Time.deltaTime);
            TeamAnnouncer.color = aColour;
            yield return new WaitForEndOfFrame();
        } while (aColour.a < 1.0f);

        // A displayTime of zero or less leaves the message fully visible until the next
        // announcement replaces it.
        if (displayTime > 0.0f) {
            yield return new WaitForSeconds(displayTime);
        }
        else {
            yield break;
        }

        // The fade-out runs at half the fade-in speed, taking about 0.4 s to reach transparent.
        do {
            aColour.a = Mathf.MoveTowards(aColour.a, 0.0f, 2.5f * Time.deltaTime);
            TeamAnnouncer.color = aColour;
            yield return new WaitForEndOfFrame();
        } while (aColour.a > 0.0f);
    }

    public void TeamIcon(int team, bool show) {
        // team must be a valid index into both icon arrays.
        PreTeamIcons[team].SetActive(show);
        PostTeamIcons[team].SetActive(show);
    }

    public void UpdateScore(int orange, int blue) {
        HUDScore[0].text = orange.ToString();
        HUDScore[1].text = blue.ToString();
    }

    public void UpdateRounds(int round) {
        // Both player views show the same text; for example, round 3 with MaxSteps 10 gives
        // "3/10".
        HUDRounds[0].text = HUDRounds[1].text = round.ToString() + "/" + _gm.GetLevel().MaxSteps;
    }
}
