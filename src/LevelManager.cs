/*
 * Runs a turn-based, multi-team version of Conway's Game of Life on a grid of spawned BuddyBase
 * objects, one world unit per cell, and picks each buddy's sprite from how it joins its same-team
 * neighbours. Start sizes the camera and background to the grid and allocates the per-cell arrays,
 * all indexed [x][y]; once StartSim is called, Update calls Step every StepTime seconds. Step
 * works in two phases: for each cell, SetBestBuds copies the 3x3 neighbourhood into the shared
 * _bestBuds window and BudStep queues a Death or Life action, then RunActions applies every queued
 * action at once, so each decision reads the board as it stood before the step. _bestBuds is
 * scratch state that every SetBestBuds call overwrites, so each method that reads it refills it
 * for its own cell first. After the board changes, SetBlob maps each buddy's same-team neighbours
 * to an index from 0 to 254 in Blobs, and Step ends the game through GameManager on a stalled
 * board, at the step limit or when a team is empty.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Per-cell actions that BudStep queues and RunActions carries out and then resets to Nothing.
    /// </summary>
    private enum Actions { Nothing, Death, Life, Move };


    // simulation stuff
    private GameManager _gm;
    /// <summary>
    /// Occupancy flags, one per cell. A flag is set as soon as a birth is decided and cleared as
    /// soon as a death is decided, so it can lead _allBuds by one phase within a step.
    /// </summary>
    private bool[][] _gridPos;
    /// <summary>
    /// Live buddy objects by cell, or null. Only RunActions, PlaceBuddy and SuperKillBuddy change
    /// this array, so it holds the pre-step board while BudStep runs.
    /// </summary>
    private BuddyBase[][] _allBuds;
    /// <summary>
    /// 3x3 neighbourhood window, where [1][1] is the centre cell and [i][j] holds the buddy at (x +
    /// i - 1, y + j - 1), or null when that cell is empty or off the grid.
    /// </summary>
    private BuddyBase[][] _bestBuds;
    /// <summary>
    /// Team that a queued Life action will give the new buddy; -1 means no birth has been planned
    /// for that cell.
    /// </summary>
    private int[][] _teamPlan;
    /// <summary>
    /// Queued action for each cell, read and reset by RunActions.
    /// </summary>
    private Actions[][] _actions;
    private bool _simulating;
    /// <summary>
    /// Seconds left before the next automatic Step.
    /// </summary>
    private float _simTimer;
    private int _stepCount;
    /// <summary>
    /// Buddies per team, indexed by team number, which also indexes TeamColours. Step rebuilds it
    /// from the board as it stood when the step began.
    /// </summary>
    private int[] _teamCounts;
                          

    // managed in Unity Editor
    public BuddyBase BuddyObj;
    /// <summary>
    /// Grid width and height in cells; cell (x, y) sits at world position (x, y, 0).
    /// </summary>
    public Vector2Int GridSize;
    /// <summary>
    /// Seconds between automatic steps while simulating.
    /// </summary>
    public float StepTime;
    /// <summary>
    /// Number of applied steps after which Step ends the game.
    /// </summary>
    public int MaxSteps;
    /// <summary>
    /// One colour per team. Its length sets the number of teams that the team counts, FindBestTeam
    /// and GenerateRandomBoard use.
    /// </summary>
    public Color[] TeamColours;    
    public Transform BgPlate;
    /// <summary>
    /// Connection sprites. The SetBlob methods read entries 0 to 254, one for each non-empty set of
    /// the eight neighbour positions.
    /// </summary>
    public Sprite[] Blobs;




    #region BASICS
    /// <summary>
    /// Hands this level to GameManager.Instance, centres the camera, allocates every grid array at
    /// GridSize, and resets the counters. It must run before any other method here, since they all
    /// index these arrays.
    /// </summary>
    public void Start()
    {
        _gm = GameManager.Instance;
        _gm.RegLevel(this);

        // Cells are centred on integer coordinates 0 to size - 1, so the grid's middle is size / 2
        // - 0.5. For example, a width of 10 gives x = 4.5, halfway between cells 0 and 9.
        Camera.main.transform.position = new Vector3((GridSize.x * 0.5f) - 0.5f, (GridSize.y * 0.5f) - 0.5f , -10);
        // An orthographic size is half the visible height in world units, so exactly GridSize.y
        // rows fit on screen vertically.
        Camera.main.orthographicSize = GridSize.y * 0.5f;

        _gridPos = new bool[GridSize.x][];
        for (int x = 0; x < GridSize.x; x++)
        {
            _gridPos[x] = new bool[GridSize.y];
            for (int y = 0; y < GridSize.y; y++)
            {
                _gridPos[x][y] = false;
            }
        }

        // These three arrays share the [x][y] layout of _gridPos. They start as empty cell, no
        // action and no planned team.
        _actions = new Actions[GridSize.x][];
        _allBuds = new BuddyBase[GridSize.x][];
        _teamPlan = new int[GridSize.x][];
        for (int x = 0; x < GridSize.x; x++)
        {
            _actions[x] = new Actions[GridSize.y];
            _allBuds[x] = new BuddyBase[GridSize.y];
            _teamPlan[x] = new int[GridSize.y];
            for (int y = 0; y < GridSize.y; y++)
            {
                _allBuds[x][y] = null;
                _actions[x][y] = Actions.Nothing;
                _teamPlan[x][y] = -1;
            }
        }

        // The window is always 3x3, whatever the grid size.
        _bestBuds = new BuddyBase[3][];
        for (int x = 0; x < 3; x++)
        {
            _bestBuds[x] = new BuddyBase[3];
            for (int y = 0; y < 3; y++)
            {
                _bestBuds[x][y] = null;
            }
        }

        _simulating = false;
        // One counter per team colour, so team numbers must stay below TeamColours.Length.
        _teamCounts = new int[TeamColours.Length];
        for (int i = 0; i < _teamCounts.Length; i++)
        {
            _teamCounts[i] = 0;
        }

        ClearStepCount();

        // Scales the background to span the whole grid, one unit per cell.
        BgPlate.localScale = new Vector3(GridSize.x, GridSize.y, 1f);
    }

    private void Update()
    {
        if (_simulating)
        {
            // Only counts down while simulating, so StopSim freezes the timer at its current
            // value.
            _simTimer -= Time.deltaTime;
            if (_simTimer <= 0f)
            {
                // The timer is reset rather than carried over, so at most one step runs per frame,
                // however long the frame took.
                _simTimer = StepTime;
                Step();
            }
        }
    }
    #endregion


    #region SIMULATION
    /// <summary>
    /// Advances the board one generation. It first decides every cell against the unchanged board,
    /// then applies all changes, then checks the end conditions and updates the score and round
    /// display.
    /// </summary>
    public void Step()
    {
        // be extra sure no stale data from before was reported
        for (int i = 0; i < _teamCounts.Length; i++)
        {
            _teamCounts[i] = 0;
        }

        // Each cell refills the shared window for itself right before BudStep reads it.
        for (int x = 0; x < GridSize.x; x++)
        {
            for (int y = 0; y < GridSize.y; y++)
            {
                SetBestBuds(x, y);
                BudStep(x, y);
            }
        }
        // When nothing changed, RunActions has already ended the game, so this tick neither counts
        // as a step nor updates the UI.
        if (!RunActions())
        {
            return;
        }
        // Counts only steps that changed at least one cell.
        _stepCount++;

        // end-sim checks 1/2: if the game has gone too long
        if (_stepCount >= MaxSteps)
        {
            _gm.OnSimEnd();
            return;
        }

        // end-sim checks 2/2: if one side has been squished flat
        for (int i = 0; i < _teamCounts.Length; i++)
        {
            // These counts come from BudStep, so they describe the board as it was before this
            // step's births and deaths.
            if (_teamCounts[i] == 0)
            {
                _gm.OnSimEnd();
                return;
            }
        }

        // was not an end-of-sim checkpoint, so update the UI as usual
        _gm.GetUI().UpdateScore(_teamCounts[0], _teamCounts[1]);
        // The score display reads only teams 0 and 1.
        _gm.GetUI().UpdateRounds(_stepCount);
    }
    
    /// <summary>
    /// Decides one cell's fate from the window that SetBestBuds filled for (x, y). A live buddy
    /// survives with 2 or 3 neighbours only if the majority team of its 3x3 block, itself included,
    /// is still its own team. An empty cell is born with exactly 3 neighbours. Both outcomes are
    /// queued, not applied.
    /// </summary>
    private void BudStep(int x, int y)
    {
        int freq = 0;
        int death = 0;
        bool hadBud = _allBuds[x][y] != null;

        if (hadBud)
        {
            _allBuds[x][y].OnStep();
            // Counts this cell toward its team's population for the step's end checks and score.
            _teamCounts[_allBuds[x][y].GetTeam()]++;
        }

        // Walks all nine window slots, counting occupied ones other than the centre.
        for (int x2 = 0; x2 < _bestBuds.Length; x2++)
        {
            for (int y2 = 0; y2 < _bestBuds[x2].Length; y2++)
            {
                // The centre slot [1][1] is the cell itself and must not count as its own
                // neighbour.
                if (_bestBuds[x2][y2] != null && !(x2 == 1 && y2 == 1))
                {
                    freq++;
                    // maybe they'll find a friend to look at            
                    if (hadBud && Random.Range(0, 100) > 90)
                    {
                        // Random.Range with ints excludes the upper bound, so values 91 to 99
                        // pass: about a 9% chance for each neighbour, and a later neighbour that
                        // passes overrides an earlier one.
                        _allBuds[x][y].LookAt(_bestBuds[x2][y2].transform.position);
                    }
                }
                else
                {
                    if (!InBounds((x + x2) - 1, (y + y2) - 1))
                    {
                        death++;
                    }
                }
            }
        }

        if (hadBud)
        {
            // Example: a team 0 buddy with three neighbours of team 1 has freq 3, but FindBestTeam
            // sees three team 1 buddies against one team 0, so it dies, converted out by the
            // majority.
            if (freq < 2 || freq > 3 || FindBestTeam(x, y) != _allBuds[x][y].GetTeam())
            {
                KillBuddy(x, y);
                // The flag is cleared now but the object stays in _allBuds until RunActions, so
                // cells scanned later this step still see this buddy as a neighbour.
                ClearGridPos(x, y);
            }
        }
        else
        {
            // ClaimGridPos fails when the cell's flag is already set, so a cell is never planned
            // for birth twice.
            if (freq == 3 && ClaimGridPos(x, y))
            {
                CreateBuddy(x, y);
                // For an empty cell the centre is null, so the majority among the three parents
                // decides the team. With three different teams, the one seen first in the window
                // scan wins.
                _teamPlan[x][y] = FindBestTeam(x, y);
            }
        }
    }

    /// <summary>
    /// Sets the timer to a full StepTime, so the first step runs StepTime seconds after starting,
    /// not at once.
    /// </summary>
    public void StartSim() { _simulating = true; _simTimer = StepTime; }
    public void StopSim() { _simulating = false; }
    #endregion

    #region DATA GETTERS
    /// <summary>
    /// Returns the count from the most recent Step, taken before that step's actions were applied.
    /// </summary>
    public int GetTeamCount(int team) { return _teamCounts[team]; }

    /// <summary>
    /// Returns the index of the team with the most buddies, where the lowest index wins a tie. It
    /// returns -1 when teams 0 and 1 are level, which includes an empty board.
    /// </summary>
    public int GetWinningTeam()
    {
        int bestTeamInd = 0;
        int highestCount = 0;
        for (int i = 0; i < _teamCounts.Length; i++)
        {
            if (_teamCounts[i] > highestCount)
            {
                highestCount = _teamCounts[i];
                bestTeamInd = i;
            }
        }

        // a draw has no winner
        if (_teamCounts[0] == _teamCounts[1])
        {
            // For example, counts {3, 7} give 1, while {5, 5} give -1 even though bestTeamInd
            // would be 0.
            return -1;
        }
        return bestTeamInd;
    }
    #endregion

    #region HELPERS
    /// <summary>
    /// Fills _bestBuds with the 3x3 block centred on (x, y). Off-grid slots become null, so grid
    /// edges act as empty cells rather than wrapping around.
    /// </summary>
    private void SetBestBuds(int x, int y)
    {
        int x2, y2;
        for (int y3 = 0; y3 < 3; y3++)
        {
            for (int x3 = 0; x3 < 3; x3++)
            {
                x2 = x + (x3 - 1);
                y2 = y + (y3 - 1);
                if (InBounds(x2, y2))
                {                    
                    _bestBuds[x3][y3] = FindBuddyAt(x2, y2);
                }
                else
                {
                    _bestBuds[x3][y3] = null;
                }
            }
        }
    }

    /// <summary>
    /// True only for 0 &lt;= x &lt; GridSize.x and 0 &lt;= y &lt; GridSize.y.
    /// </summary>
    public bool InBounds(int x, int y)
    {
        return x >= 0 && y >= 0 && x < GridSize.x && y < GridSize.y;
    }

    /// <summary>
    /// Indexes the array directly, so the coordinates must already be in bounds.
    /// </summary>
    public BuddyBase FindBuddyAt(int x, int y)
    {
        return _allBuds[x][y];
    }

    /// <summary>
    /// Maps neighbour ring index 0 to 7 (clockwise from top-left, as in the diagram above SetBlob)
    /// to a _bestBuds column and row, where row 2 is the top because world y grows upward. For
    /// example, index 3 (middle-right) gives (2, 1).
    /// </summary>
    public void IndexToCoord(int index, out int x, out int y)
    {
        switch (index)
        {
            case 0:
                x = 0; y = 2;
                break;
            case 1:
                x = 1; y = 2;
                break;
            case 2:
                x = 2; y = 2;
                break;
            case 3:
                x = 2; y = 1;
                break;
            case 4:
                x = 2; y = 0;
                break;
            case 5:
                x = 1; y = 0;
                break;
            case 6:
                x = 0; y = 0;
                break;
            case 7:
                x = 0; y = 1;
                break;
            // Any index outside 0 to 7 falls back to the bottom-left slot.
            default:
                x = 0; y = 0;
                break;
        }
    }

    /// <summary>
    /// Reads the occupancy flag, not _allBuds, so it can disagree with FindBuddyAt in the middle of
    /// a step.
    /// </summary>
    public bool CheckForLife(int x, int y) { return _gridPos[x][y]; }
    /// <summary>
    /// Sets the flag and returns true only when it was clear; the assignment expression supplies
    /// the true.
    /// </summary>
    public bool ClaimGridPos(int x, int y) { if (CheckForLife(x, y)) { return false; } return (_gridPos[x][y] = true); }
    public void ClearGridPos(int x, int y) { _gridPos[x][y] = false; }

    /// <summary>
    /// Only queues the birth; the object appears when RunActions runs, using the team stored in
    /// _teamPlan.
    /// </summary>
    public void CreateBuddy(int x, int y) { _actions[x][y] = Actions.Life; }
    /// <summary>
    /// Spawns a buddy at once, outside the step cycle, and redraws the sprites of it and of every
    /// occupied cell in its 3x3 block so the neighbours connect to it. The caller is expected to
    /// have claimed the cell's flag, as GenerateRandomBoard does.
    /// </summary>
    public void PlaceBuddy(int x, int y, int team)
    {
        // The cell's world position equals its grid coordinates, matching the camera setup in
        // Start.
        _allBuds[x][y] = Instantiate(BuddyObj, new Vector3(x, y, 0f), Quaternion.identity);
        _allBuds[x][y].SetTeam(team, TeamColours[team]);

        SetBestBuds(x, y);
        int x2, y2;
        // The centre slot is the new buddy itself, so its own sprite is set here along with its
        // neighbours'.
        for (int x3 = 0; x3 < 3; x3++)
        {
            for (int y3 = 0; y3 < 3; y3++)
            {
                if (_bestBuds[x3][y3] != null)
                {
                    x2 = x + x3 - 1;
                    y2 = y + y3 - 1;
                    SetBlob(x2, y2);
                    // SetBlob refills _bestBuds for the neighbour it draws, so the window is
                    // restored for (x, y) before the loop reads its next slot.
                    SetBestBuds(x, y);
                }
            }
        }


    }
    /// <summary>
    /// Only queues the death; the flag is cleared and the object destroyed in RunActions.
    /// </summary>
    public void KillBuddy(int x, int y) { _actions[x][y] = Actions.Death; }
    /// <summary>
    /// Destroys a buddy at once, skipping the action queue, and does nothing on an empty cell. It
    /// leaves the occupancy flag alone, so callers clear it separately.
    /// </summary>
    public void SuperKillBuddy(int x, int y) { if (_allBuds[x][y] != null) { Destroy(_allBuds[x][y].gameObject); _allBuds[x][y] = null; } }

    /// <summary>
    /// Applies the queued actions, resetting each to Nothing, and counts how many were applied. If
    /// no cell changed, the board has stalled and the game ends before any sprites are redrawn, and
    /// false tells Step that this tick ended the game.
    /// </summary>
    public bool RunActions()
    {
        // Counts applied actions; zero means the board reached a state that no longer changes.
        int changes = 0;
        // every step, every tile
        for (int x = 0; x < GridSize.x; x++)
        {
            for (int y = 0; y < GridSize.y; y++)
            {
                // poor boy's switch/case
                Actions action = _actions[x][y];
                if (action == Actions.Death)
                {
                    changes++;
                    _actions[x][y] = Actions.Nothing;
                    // A Death is queued only for cells that held a buddy when BudStep ran, so the
                    // object exists here.
                    Destroy(_allBuds[x][y].gameObject);
                    _allBuds[x][y] = null;

                    ClearGridPos(x, y);
                }

                else if (action == Actions.Life)
                {
                    changes++;
                    _actions[x][y] = Actions.Nothing;
                    // The team comes from _teamPlan, set when BudStep queued this birth.
                    _allBuds[x][y] = Instantiate(BuddyObj, new Vector3(x, y, 0f), Quaternion.identity);
                    _allBuds[x][y].SetTeam(_teamPlan[x][y], TeamColours[_teamPlan[x][y]]);
                }

                else if (action == Actions.Move)
                {
                    changes++;
                    _actions[x][y] = Actions.Nothing;

                    SetBestBuds(x, y);
                    int sx;
                    int sy;
                    GetCoordOfMover(x, y, out sx, out sy);

                    _allBuds[x][y] = _allBuds[sx][sy];
                    _allBuds[sx][sy] = null;

                    ClearGridPos(sx, sy);
                }
            }
        }


        // whilst we're at it, if there are no more changes, end the sim
        if (changes == 0)
        {
            _gm.OnSimEnd();
            return false;
        }

        SetBlobs();
        return true;
    }

    /// <summary>
    /// Redraws the sprite of every live buddy after a step, because a birth or death changes the
    /// connections of all cells around it.
    /// </summary>
    private void SetBlobs()
    {
        // set blobs on the living
        for (int x = 0; x < GridSize.x; x++)
        {
            for (int y = 0; y < GridSize.y; y++)
            {
                if (_allBuds[x][y] != null)
                {
                    SetBlob(x, y);
                }
            }
        }
    }

    /*  numbering is thus:
     *            
     *        TL  TM  TR     0  1  2
     *        ML  MM  MR  =  7 (c) 3
     *        BL  BM  BR     6  5  4
     *        
     *        where c is your tile, you don't get yourself counted!
     *        
     */

    private void SetBlob(int x, int y)
    {
        // Chooses one buddy's sprite from which of its eight neighbours belong to its own team.
        // The cell must hold a buddy, because its team is read.
        int sx, sy;
        int edgeCount = 0;
        bool[] edges = new bool[8]; // TL, TM,  TR, MR,  BR, BM,  BL, ML
        SetBestBuds(x, y);

        for (int i = 0; i < edges.Length; i++)
        {
            IndexToCoord(i, out sx, out sy);
            // edges[i] is true for ring position i when that neighbour exists and shares this
            // buddy's team; other teams and empty or off-grid cells count as open.
            edges[i] = _bestBuds[sx][sy] != null && _bestBuds[sx][sy].GetTeam() == _allBuds[x][y].GetTeam();
            if (edges[i])
            {
                edgeCount++;
            }
        }

        // Each connection count owns its own band of Blobs: 1 uses 0 to 7, 2 uses 8 to 35, 3 uses
        // 36 to 91, 4 uses 92 to 161, 5 uses 162 to 217, 6 uses 218 to 245, 7 uses 246 to 253, and
        // 8 uses 254. The band sizes are the binomial counts of choosing that many of 8 positions.
        switch (edgeCount)
        {
            case 1:
                SetBlob1Conn(x, y, edges);
                return;
            case 2:
                SetBlob2Conn(x, y, edges);
                return;
            case 3:
                SetBlob3Conn(x, y, edges);
                return;
            case 4:
                SetBlob4Conn(x, y, edges);
                return;
            case 5:
                SetBlob5Conn(x, y, edges);
                return;
            case 6:
                SetBlob6Conn(x, y, edges);
                return;
            case 7:
                SetBlob7Conn(x, y, edges);
                return;
            case 8:
                SetBlob8Conn(x, y, edges);
                return;
            // With no same-team neighbours the sprite is cleared.
            default:
                _allBuds[x][y].SetBlob(null);
                return;
        }
    }

    /// <summary>
    /// The single connected position is its own index: a buddy joined only on the middle-right gets
    /// Blobs[3]. The count of 1 guarantees the loop stops within the array.
    /// </summary>
    private void SetBlob1Conn(int x, int y, bool[] conns)
    {        
        int offset = 0;
        while (!conns[offset])
        {
            offset++;
        }
        _allBuds[x][y].SetBlob(Blobs[offset]);
    }
    /// <summary>
    /// Indexes the pairs of positions in lexicographic order, starting at 8. Each branch finds the
    /// lower position and then walks to the higher one. For example, TM and MR (positions 1 and 3)
    /// fail the conns[0] test, take the conns[1] branch and give 13 + 3 = 16, right after {1,2} at
    /// 15.
    /// </summary>
    private void SetBlob2Conn(int x, int y, bool[] conns)
    {
        int offset = 8;
        if (conns[0])
        {
            int sub = 1;
            offset -= sub;
            while(!conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset + sub]);
            return;
        }
        
        if (conns[1])
        {
            offset = 15;
            int sub = 2;
            offset -= sub;
            while(!conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset + sub]);
            return;
        }
        
        if (conns[2])
        {
            offset = 21;
            int sub = 3;
            offset -= sub;
            while(!conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset + sub]);
            return;
        }
        
        if (conns[3])
        {
            offset = 26;
            int sub = 4;
            offset -= sub;
            while(!conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset + sub]);
            return;
        }
        
        if (conns[4])
        {
            offset = 30;
            int sub = 5;
            offset -= sub;
            while (!conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset + sub]);
            return;
        }

        if (conns[5])
        {
            offset = 33;
            int sub = 6;
            offset -= sub;
            while (!conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset + sub]);
            return;
        }
        // Reaching here means neither of positions 0 to 5 is set, so the pair is {6,7}, the last
        // entry.
        _allBuds[x][y].SetBlob(Blobs[35]);
    }
    /// <summary>
    /// Indexes the sets of three positions in lexicographic order from 36 to 91. The nested tests
    /// fix the two lowest positions, and the loop finds the third. For example, {2,4,6} takes the
    /// conns[2] then conns[4] branch and gives 71 + 6 = 77.
    /// </summary>
    private void SetBlob3Conn(int x, int y, bool[] conns)
    {
        int offset;
        if (conns[0])
        {
            if (conns[1])
            {
                offset = 36;
                int sub = 2;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[2])
            {
                offset = 42;
                int sub = 3;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[3])
            {
                offset = 47;
                int sub = 4;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[4])
            {
                offset = 51;
                int sub = 5;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[5])
            {
                offset = 54;
                int sub = 6;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[56]);
            return;
        }
        if (conns[1])
        {
            if (conns[2])
            {
                offset = 57;
                int sub = 3;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[3])
            {
                offset = 62;
                int sub = 4;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[4])
            {
                offset = 66;
                int sub = 5;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[5])
            {
                offset = 69;
                int sub = 6;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[71]);
            return;
        }
        if (conns[2])
        {
            if (conns[3])
            {
                offset = 72;
                int sub = 4;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[4])
            {
                offset = 76;
                int sub = 5;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[5])
            {
                offset = 79;
                int sub = 6;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[81]);
            return;
        }
        if (conns[3])
        {
            if (conns[4])
            {
                offset = 82;
                int sub = 5;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            if (conns[5])
            {
                offset = 85;
                int sub = 6;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[87]);
            return;
        }
        if (conns[4])
        {
            if (conns[5])
            {
                offset = 88;
                int sub = 6;
                offset -= sub;
                while (!conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[90]);
            return;
        }

        _allBuds[x][y].SetBlob(Blobs[91]);
    }
    /// <summary>
    /// Indexes the sets of four positions in lexicographic order from 92 to 161, fixing the three
    /// lowest positions by nested tests and finding the fourth by the loop. For example, {0,1,2,5}
    /// walks sub from 3 to 5 and gives 89 + 5 = 94, after {0,1,2,3} at 92 and {0,1,2,4} at 93.
    /// </summary>
    private void SetBlob4Conn(int x, int y, bool[] conns)
    {
        int offset;
        if (conns[0])
        {
            if (conns[1])
            {
                if (conns[2])
                {
                    offset = 92;
                    int sub = 3;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[3])
                {
                    offset = 97;
                    int sub = 4;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[4])
                {
                    offset = 101;
                    int sub = 5;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[5])
                {
                    offset = 104;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[106]);
                return;
            }
            if (conns[2])
            {
                if (conns[3])
                {
                    offset = 107;
                    int sub = 4;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[4])
                {
                    offset = 111;
                    int sub = 5;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[5])
                {
                    offset = 114;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[116]);
                return;
            }
            if (conns[3])
            {
                if (conns[4])
                {
                    offset = 117;
                    int sub = 5;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[5])
                {
                    offset = 120;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[122]);
                return;
            }
            if (conns[4])
            {
                if (conns[5])
                {
                    offset = 123;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[125]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[126]);
            return;
        }
        if (conns[1])
        {
            if (conns[2])
            {
                if (conns[3])
                {
                    offset = 127;
                    int sub = 4;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[4])
                {
                    offset = 131;
                    int sub = 5;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[5])
                {
                    offset = 134;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[136]);
                return;
            }
            if (conns[3])
            {
                if (conns[4])
                {
                    offset = 137;
                    int sub = 5;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[5])
                {
                    offset = 140;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[142]);
                return;
            }
            if (conns[4])
            {
                if (conns[5])
                {
                    offset = 143;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[145]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[146]);
            return;
        }
        if (conns[2])
        {
            if (conns[3])
            {
                if (conns[4])
                {
                    offset = 147;
                    int sub = 5;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                if (conns[5])
                {
                    offset = 150;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[152]);
                return;
            }
            if (conns[4])
            {
                if (conns[5])
                {
                    offset = 153;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[155]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[156]);
            return;
        }
        if (conns[3])
        {
            if (conns[4])
            {
                if (conns[5])
                {
                    offset = 157;
                    int sub = 6;
                    offset -= sub;
                    while (!conns[sub])
                    {
                        sub++;
                    }
                    _allBuds[x][y].SetBlob(Blobs[offset + sub]);
                    return;
                }
                _allBuds[x][y].SetBlob(Blobs[159]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[160]);
            return;
        }
        _allBuds[x][y].SetBlob(Blobs[161]);
    }
    /// <summary>
    /// Works on the three missing positions instead of the five present. The index is 253 minus the
    /// lexicographic index that the missing set would have in the three-connection band, so the
    /// sets run downward from 217 to 162. The loops walk while conns is true, to the next gap.
    /// </summary>
    private void SetBlob5Conn(int x, int y, bool[] conns)
    {
        if (!conns[0])
        {
            if (!conns[1])
            {
                int offset = 217;
                int sub = 2;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                // Example: missing {1,3,6} means conns[0] is set and conns[1] is not, then
                // conns[3] is the second gap, giving offset 191 + 4 = 195. The loop stops at the
                // gap at 6, so the index is 195 - 6 = 189, which is 253 - 64, where 64 is the
                // index of {1,3,6} among the threes.
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[2])
            {
                int offset = 211;
                int sub = 3;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[3])
            {
                int offset = 206;
                int sub = 4;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[4])
            {
                int offset = 202;
                int sub = 5;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[5])
            {
                int offset = 199;
                int sub = 6;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[197]);
            return;
        }
        if (!conns[1])
        {
            if (!conns[2])
            {
                int offset = 196;
                int sub = 3;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[3])
            {
                int offset = 191;
                int sub = 4;
                offset += sub; 
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[4])
            {
                int offset = 187;
                int sub = 5;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[5])
            {
                int offset = 184;
                int sub = 6;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[182]);
            return;
        }
        if (!conns[2])
        {
            if (!conns[3])
            {
                int offset = 181;
                int sub = 4;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[4])
            {
                int offset = 177;
                int sub = 5;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[5])
            {
                int offset = 174;
                int sub = 6;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[172]);
            return;
        }
        if (!conns[3])
        {
            if (!conns[4])
            {
                int offset = 171;
                int sub = 5;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            if (!conns[5])
            {
                int offset = 168;
                int sub = 6;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[166]);
            return;
        }
        if(!conns[4])
        {
            if(!conns[5])
            {
                int offset = 165;
                int sub = 6;
                offset += sub;
                while (conns[sub])
                {
                    sub++;
                }
                _allBuds[x][y].SetBlob(Blobs[offset - sub]);
                return;
            }
            _allBuds[x][y].SetBlob(Blobs[163]);
            return;
        }
        _allBuds[x][y].SetBlob(Blobs[162]);
    }
    
    /// <summary>
    /// Works on the two missing positions: the first failed test fixes the lower gap, and the loop
    /// finds the upper one. The result is 253 minus the index of the missing pair in the
    /// two-connection band. For example, missing {2,5} gives 235 - 5 = 230, which is 253 - 23.
    /// </summary>
    private void SetBlob6Conn(int x, int y, bool[] conns)
    {
        if (!conns[0])
        {
            int offset = 245;
            int sub = 1;
            offset += sub;
            while (conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset - sub]);
            return;
        }
        if (!conns[1])
        {
            int offset = 238;
            int sub = 2;
            offset += sub;
            while (conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset - sub]);
            return;
        }
        if (!conns[2])
        {
            int offset = 232;
            int sub = 3;
            offset += sub;
            while (conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset - sub]);
            return;
        }
        if (!conns[3])
        {
            int offset = 227;
            int sub = 4;
            offset += sub;
            while (conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset - sub]);
            return;
        }
        if (!conns[4])
        {
            int offset = 223;
            int sub = 5;
            offset += sub;
            while (conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset - sub]);
            return;
        }
        if (!conns[5])
        {
            int offset = 220;
            int sub = 6;
            offset += sub;
            while (conns[sub])
            {
                sub++;
            }
            _allBuds[x][y].SetBlob(Blobs[offset - sub]);
            return;
        }
        _allBuds[x][y].SetBlob(Blobs[218]);
    }
    /// <summary>
    /// One position is missing, and the loop stops at it. The index is 253 minus that position: a
    /// gap at MR (3) gives 246 + 4 = 250.
    /// </summary>
    private void SetBlob7Conn(int x, int y, bool[] conns)
    {
        int offset = 246;
        int sub = 0;
        while(conns[sub])
        {
            sub++;
        }
        _allBuds[x][y].SetBlob(Blobs[offset + (7 - sub)]);
    }
    /// <summary>
    /// Fully surrounded by its own team, so there is only one choice.
    /// </summary>
    private void SetBlob8Conn(int x, int y, bool[] conns)
    {
        _allBuds[x][y].SetBlob(Blobs[254]);
    }


    /// <summary>
    /// Tallies the teams of every buddy in the 3x3 block around (x, y), centre included, and
    /// returns the team with the most. It refills _bestBuds for (x, y) itself, so callers reading
    /// the window afterwards get this cell's block.
    /// </summary>
    private int FindBestTeam(int x, int y)
    {
        int bestTeamInd = 0;
        int grabbedTeamInd;
        int[] counts = new int[TeamColours.Length];
        int highestCount = 0;

        SetBestBuds(x, y);

        // for each buddy in the neighbourhood
        for (int x2 = 0; x2 < 3; x2++)
        {
            for (int y2 = 0; y2 < 3; y2++)
            {
                if (_bestBuds[x2][y2] != null)
                {
                    // if we found a buddy, add their team to the stack and see if we're winning
                    grabbedTeamInd = _bestBuds[x2][y2].GetTeam();
                    // The leader changes only when a count strictly passes the highest so far, so
                    // in a tie the team that reached that count first in the column-by-column scan
                    // wins.
                    counts[grabbedTeamInd]++;
                    if (counts[grabbedTeamInd] > highestCount)
                    {
                        highestCount = counts[grabbedTeamInd];
                        bestTeamInd = grabbedTeamInd;
                    }
                }
            }
        }

        // With no buddies in the block, team 0 is returned.
        return bestTeamInd;
    }

    /// <summary>
    /// Scans the current _bestBuds window, centre excluded, for a buddy whose GetTravelDest x and y
    /// equal (dx, dy). sx and sy become that buddy's column and row in the window, 0 to 2. If none
    /// match, they stay at (dx, dy). The caller must fill the window first.
    /// </summary>
    private void GetCoordOfMover(int dx, int dy, out int sx, out int sy)
    {
        sx = dx;
        sy = dy;
        // for each buddy in the neighbourhood
        for (int x = 0; x < 3; x++)
        {
            for (int y = 0; y < 3; y++)
            {
                if ((x != 1 || y != 1) && _bestBuds[x][y] != null)
                {
                    Vector3 dest = _bestBuds[x][y].GetTravelDest();
                    if (dest.x == dx && dest.y == dy)
                    {
                        sx = x;
                        sy = y;
                        return;
                    }                    
                }
            }
        }
    }    

    /// <summary>
    /// Resets the counter that Step compares with MaxSteps and reports as rounds.
    /// </summary>
    public void ClearStepCount() { _stepCount = 0; }
    public int GetStepCount() { return _stepCount; }

    /// <summary>
    /// Removes every buddy whose cell is flagged as occupied, destroying each at once and clearing
    /// its flag.
    /// </summary>
    public void ClearGrid()
    {
        for (int x = 0; x < GridSize.x; x++)
        {
            for (int y = 0; y < GridSize.y; y++)
            {
                if (CheckForLife(x, y))
                {
                    SuperKillBuddy(x, y);
                    ClearGridPos(x, y);
                }
            }
        }
    }

    /// <summary>
    /// Visits every cell and, with about a 19% chance, flips it: an occupied cell is emptied, and
    /// an empty one gets a buddy of a random team. On an empty grid this seeds a random board; on a
    /// populated one it toggles that share of cells.
    /// </summary>
    public void GenerateRandomBoard()
    {
        for (int x = 0; x < GridSize.x; x++)
        {
            for (int y = 0; y < GridSize.y; y++)
            {
                // Values 81 to 99 pass, 19 of the 100 possible.
                if (Random.Range(0, 100) > 80)
                {
                    if (CheckForLife(x, y))
                    {
                        SuperKillBuddy(x, y);
                        ClearGridPos(x, y);
                    }
                    else
                    {
                        if (ClaimGridPos(x, y))
                        {
                            // The int overload excludes the upper bound, so teams range from 0 to
                            // TeamColours.Length - 1.
                            PlaceBuddy(x, y, Random.Range(0, TeamColours.Length));
                        }
                        else
                        {
                            // ClaimGridPos fails only when the flag is set, which the check above
                            // has already ruled out for this cell, so this branch only logs an
                            // unexpected state.
                            Debug.LogError("One of those \"You'll never see this\" points - couldn't claim " + x + ", " + y + " for placing a buddy");
                        }
                    }
                }
            }
        }
    }
    #endregion
}
