/*
 * Runs a 4x4 sliding-tile puzzle on Unity UI. Each tile carries a number and one of four elements,
 * and a swipe slides every row or column toward one edge, adding equal elements and subtracting
 * different elements of the same parity. moveCoroutine snapshots the board and runs one coroutine
 * per line; each line repeats single-cell steps, waiting for each step's animation. If anything
 * moved, moveCoroutine stores the snapshot for step-back, spawns a tile and tests for game over.
 * Reaching currLevel in all four elements raises the level, saves a best record and widens the
 * range of spawned numbers; isWaiting gates board input and isAnimating gates screen transitions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Picks which line lists and which step order moveCoroutine uses: up and left pull tiles toward
/// index 0 of each column or row, down and right toward index 3.
/// </summary>
public enum MoveDirection
{
    up,   //0
    down, //1
    left, //2
    right //3
}


/// <summary>
/// Keeps the board as two parallel views, Tile components for data and each tile's first child
/// Transform for the moving graphic, both indexed row-major from the first 16 children of
/// puzzleBackgroundTran.
/// </summary>
public class GameManager : MonoBehaviour
{
    [Header("Game Data Storing")]
    public Transform puzzleBackgroundTran;
    /// <summary>
    /// The line tables in colsAndRowsInit and the fixed three-pair scans are written for four cells
    /// per line, so changing size alone does not resize the board logic.
    /// </summary>
    private const int size = 4;
    private const int total = size * size;

    /// <summary>
    /// Row-major: index = row * 4 + column, so index 6 is row 1, column 2.
    /// </summary>
    private Tile[] AllTilesArr = new Tile[total];
    /// <summary>
    /// Tiles whose number is 0; rebuilt after every valid move, shrunk by Generate, and its count
    /// is the first test in checkIfMovable.
    /// </summary>
    private List<Tile> EmptyTiles = new List<Tile>();

    /// <summary>
    /// Each entry lists one line's four tiles starting from the top cell (columns) or the left cell
    /// (rows).
    /// </summary>
    private List<Tile[]> columns = new List<Tile[]>();
    private List<Tile[]> rows = new List<Tile[]>();
    /// <summary>
    /// Graphics that the animations move, grouped into columnsTrans and rowsTrans with the same
    /// indices as columns and rows.
    /// </summary>
    private Transform[] TransArr = new Transform[total];
    private List<Transform[]> columnsTrans = new List<Transform[]>();
    private List<Transform[]> rowsTrans = new List<Transform[]>();
    /// <summary>
    /// Set when any line performs at least one step this turn; only then does the turn count.
    /// </summary>
    private bool validMove;
    /// <summary>
    /// Element of the next spawned tile, always in 0..3.
    /// </summary>
    private int nextElement = 0;
    /// <summary>
    /// Spawned numbers run from 1 to maxNumberRange inclusive; derived as bestLevel / 4 + 1, so a
    /// best level of 9 gives 1..3.
    /// </summary>
    private int maxNumberRange = 1;

    [Header("Move Count")]
    public Text moveCountText;
    public Text bestRecordText;
    /// <summary>
    /// Counts valid moves only; a swipe that moves nothing is not counted.
    /// </summary>
    private int moveCount;

    [Header("Crystal Bar")]
    public Transform crystalBar;

    /// <summary>
    /// A tile whose number reaches currLevel through a spawn or a merge marks its element as
    /// reached.
    /// </summary>
    private int currLevel = 1;
    /// <summary>
    /// Bit i is set once element i has been reached; 15 (all four bits) triggers updateMission.
    /// </summary>
    private int targetBitField = 0;
    /// <summary>
    /// Highest qualifying number recorded per element; updateMission uses the smallest of these to
    /// pick the next level.
    /// </summary>
    int[] maxElementArr = new int[4];

    [Header("Mission Update")]
    public Transform missionTrans;
    private int bestLevel;

    public GameObject gameOverScreen;
    public Animator restartBtnAnim;

    [Header("Game State")]
    [HideInInspector]
    public bool isWaiting = true;

    const int lastStepCD = 10;
    public Transform lastStepButton;
    [Header("Last Step")]
    private TileData[] LastStepTilesArr = new TileData[total];
    /// <summary>
    /// Valid moves still needed before step-back unlocks; 5 at the start, 10 after each use.
    /// </summary>
    private int lastStepCount = 5;
    /// <summary>
    /// Target bits and level from before the last valid move, restored together with
    /// LastStepTilesArr.
    /// </summary>
    private int lastStepTargetBitField = 0;
    private int lastStepLevel = 1;
    [HideInInspector]
    public bool watchedAd = false;

    private float psStartSize;
    private float psChildRadius;
    private float psStartSpeed;
    private GameObject ps;

    /// <summary>
    /// After specialCountDown spawns, each spawn becomes special with chance 1 in specialProb.
    /// </summary>
    private const int specialProb = 8;
    private int specialCountDown = 7;

    [Header("UI Item")]
    public GameObject gameTitle;
    public GameObject tutorialScreen;
    public GameObject restartBtn;

    [Header("Menu")]
    public GameObject menuScreen;
    public Image soundImage;
    public Animator[] menuAnims = new Animator[4];
    private bool soundDisplay;

    /// <summary>
    /// Blocks overlapping screen transitions (tutorial, menu, restart); independent of isWaiting.
    /// </summary>
    private bool isAnimating = false;
    private int counter;

    [HideInInspector]
    public static GameManager ins;

    private void Awake()
    {
        ins = this;
        // Slide animations advance one step per frame, so the frame rate sets how fast they play.
        Application.targetFrameRate = 60;
    }

    private void Start()
    {
        StartCoroutine(StartGame());
    }

    /// <summary>
    /// Sets up the board and spawns the two opening tiles, unless the tutorial has not been seen
    /// yet.
    /// </summary>
    private IEnumerator StartGame()
    {
        // On first run only the tutorial is shown; hideTutorialScreenDelay sets the flag and calls
        // Start again, so the second pass takes the else branch.
        if (PlayerPrefs.GetInt("tutorial", 0) == 0)
        {
            tutorialScreen.SetActive(true);
            yield return new WaitForSeconds(TranslateFilter.ins.WaitFadeOut());
        }
        else
        {
            bestRecordText.text = PlayerPrefs.HasKey("BestRecord") ? "Lv." + PlayerPrefs.GetInt("BestRecord") : "-";
            bestLevel = PlayerPrefs.GetInt("BestRecord", 0);
            // Same rule as in updateMission, so a returning player's spawn range follows the saved
            // best level.
            maxNumberRange = bestLevel / 4 + 1;
            yield return new WaitForSeconds(TranslateFilter.ins.WaitFadeOut());
            soundDisplay = PlayerPrefs.GetInt("sound", 1) == 1;
            soundImage.sprite = Resources.Load<Sprite>(soundDisplay ? "UI_Icon_SoundOn" : "UI_Icon_SoundOff");
            // Child order of puzzleBackgroundTran defines board positions; every cell starts
            // empty.
            for (int i = 0; i < total; i++) //Filling tiles into a list.
            {
                Transform t = puzzleBackgroundTran.GetChild(i);
                Tile tile = t.GetComponent<Tile>();
                AllTilesArr[i] = tile;
                LastStepTilesArr[i] = new TileData();
                EmptyTiles.Add(tile);

                // The first child is the graphic that slides during a move, while the parent Tile
                // keeps the data.
                t = t.GetChild(0);
                TransArr[i] = t;
            }
            colsAndRowsInit();

            // Step-back particle sizes scale with screen width: a 1080-pixel width gives radius
            // 216 and speed 864.
            psStartSize = Screen.width;
            psChildRadius = psStartSize / 5;
            psStartSpeed = psStartSize * 0.8f;

            // The opening tiles appear half a second apart, and input opens only after both exist.
            yield return new WaitForSeconds(0.5f);
            Generate();
            yield return new WaitForSeconds(0.5f);
            Generate();
            isWaiting = false;
        }


    }

    /// <summary>
    /// Builds the full-screen burst used during step-back, sized from the values computed in
    /// StartGame; backToLastStepCoroutine destroys it at the end.
    /// </summary>
    private void setUpParticleEffect()
    {
        ps = Instantiate(Resources.Load<GameObject>("Particle System"));
        ps.transform.SetParent(transform);
        ps.transform.localPosition = Vector3.zero;
        var main = ps.GetComponent<ParticleSystem>().main;
        main.startSize = psStartSize;
        var particleBall = ps.transform.GetChild(0).GetComponent<ParticleSystem>();
        var shape = particleBall.shape;
        shape.radius = psChildRadius;
        var main2 = particleBall.main;
        main2.startSpeed = psStartSpeed;
    }

    /// <summary>
    /// Ignored while another action holds isWaiting; otherwise locks input and restores at once.
    /// </summary>
    public void backToLastStep()
    {
        if (!isWaiting)
        {
            isWaiting = true;
            StartCoroutine(backToLastStepCoroutine());
        }
    }

    /// <summary>
    /// Locks input and shows the interstitial; the restore starts only when watchedAd becomes true
    /// and Update picks it up.
    /// </summary>
    public void backToLastStepBeforeAd()
    {
        if (!isWaiting)
        {
            isWaiting = true;
            AdInterstitial.ins.ShowInterstitial();
        }
    }

    public void backToLastStepAfterAd()
    {
        StartCoroutine(backToLastStepCoroutine());
    }

    /// <summary>
    /// Restores board, target bits and level from before the last valid move, then puts step-back
    /// on cooldown.
    /// </summary>
    private IEnumerator backToLastStepCoroutine()
    {
        watchedAd = false;
        lastStepButton.GetComponent<Button>().interactable = false;
        // Set one above the cooldown because updateLastStepCount below subtracts one straight
        // away, so the label reads "10 Turns Left".
        lastStepCount = lastStepCD + 1;

        yield return new WaitForSeconds(0.5f);
        setUpParticleEffect();

        updateLastStepCount();
        if (soundDisplay)
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_step_back"), transform.localPosition, 0.7f);
        }

        yield return new WaitForSeconds(0.1f);
        // Cells are refilled one by one, 0.05 s apart, with an element particle on each non-empty
        // cell.
        for (int i = 0; i < total; i++)
        {
            AllTilesArr[i].SetUpTile(LastStepTilesArr[i].number, LastStepTilesArr[i].element, LastStepTilesArr[i].isSpecial);
            if (LastStepTilesArr[i].number > 0)
            {
                GameObject particle = Instantiate(Resources.Load<GameObject>("particle_" + LastStepTilesArr[i].element));
                particle.transform.SetParent(transform);
                particle.transform.position = AllTilesArr[i].transform.position;

            }
            yield return new WaitForSeconds(0.05f);
        }

        // Elements missing from the saved bits are dimmed and their recorded maximum reset to 0;
        // saved ones are shown lit.
        if (targetBitField != lastStepTargetBitField)
        {
            for (int i = 0; i < 4; i++)
            {
                if ((lastStepTargetBitField & 1 << i) == 0)
                {
                    crystalBar.GetChild(i).GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f);
                    maxElementArr[i] = 0;
                }
                else
                {
                    crystalBar.GetChild(i).GetComponent<Image>().color = Color.white;
                }
            }

        }
        // Level and target bits are restored after the tiles, and the level label is redrawn to
        // match.
        targetBitField = lastStepTargetBitField;
        currLevel = lastStepLevel;
        missionTrans.GetChild(0).GetComponent<Text>().text = "Lv." + currLevel;

        yield return new WaitForSeconds(0.3f);
        isWaiting = false;
        Destroy(ps);
    }

    /// <summary>
    /// Must run after AllTilesArr and TransArr are filled, because it copies their references into
    /// the line tables.
    /// </summary>
    private void colsAndRowsInit()
    {
        columns.Add(new Tile[] { AllTilesArr[0], AllTilesArr[4], AllTilesArr[8], AllTilesArr[12] });
        columns.Add(new Tile[] { AllTilesArr[1], AllTilesArr[5], AllTilesArr[9], AllTilesArr[13] });
        columns.Add(new Tile[] { AllTilesArr[2], AllTilesArr[6], AllTilesArr[10], AllTilesArr[14] });
        columns.Add(new Tile[] { AllTilesArr[3], AllTilesArr[7], AllTilesArr[11], AllTilesArr[15] });

        rows.Add(new Tile[] { AllTilesArr[0], AllTilesArr[1], AllTilesArr[2], AllTilesArr[3] });
        rows.Add(new Tile[] { AllTilesArr[4], AllTilesArr[5], AllTilesArr[6], AllTilesArr[7] });
        rows.Add(new Tile[] { AllTilesArr[8], AllTilesArr[9], AllTilesArr[10], AllTilesArr[11] });
        rows.Add(new Tile[] { AllTilesArr[12], AllTilesArr[13], AllTilesArr[14], AllTilesArr[15] });

        columnsTrans.Add(new Transform[] { TransArr[0], TransArr[4], TransArr[8], TransArr[12] });
        columnsTrans.Add(new Transform[] { TransArr[1], TransArr[5], TransArr[9], TransArr[13] });
        columnsTrans.Add(new Transform[] { TransArr[2], TransArr[6], TransArr[10], TransArr[14] });
        columnsTrans.Add(new Transform[] { TransArr[3], TransArr[7], TransArr[11], TransArr[15] });

        rowsTrans.Add(new Transform[] { TransArr[0], TransArr[1], TransArr[2], TransArr[3] });
        rowsTrans.Add(new Transform[] { TransArr[4], TransArr[5], TransArr[6], TransArr[7] });
        rowsTrans.Add(new Transform[] { TransArr[8], TransArr[9], TransArr[10], TransArr[11] });
        rowsTrans.Add(new Transform[] { TransArr[12], TransArr[13], TransArr[14], TransArr[15] });
    }

    /// <summary>
    /// Records that t's element reached the level: with currLevel 3, a merge to 5 of element 2 sets
    /// bit 4 and raises maxElementArr[2] to 5 if it was lower.
    /// </summary>
    private void fulfillElement(Tile t)
    {
        targetBitField |= (1 << (int)t.element);
        if (maxElementArr[(int)t.element] < t.number)
        {
            maxElementArr[(int)t.element] = t.number;
        }
        // The fourth element triggers updateMission, which redraws all crystals; otherwise only
        // this element's crystal is lit.
        if (targetBitField == 15)
        {
            updateMission();

        }
        else
        {
            crystalBar.GetChild((int)t.element).GetComponent<Image>().color = Color.white;
            GameObject particle = Instantiate(Resources.Load<GameObject>("particle_" + t.element));
            particle.transform.SetParent(transform);
            particle.GetComponent<RectTransform>().position = crystalBar.GetChild((int)t.element).GetComponent<RectTransform>().position;
        }

    }

    /// <summary>
    /// Elements 0 and 2 form one pair and 1 and 3 the other (same value mod 2); empty tiles and
    /// tiles already combined this turn give 0, so no tile combines twice per turn.
    /// </summary>
    private int checkMerging(Tile t1, Tile t2)// 1: same element, -1: different element of the same pair, 0: cannot merge
    {
        if (t1.number != 0 && t2.number != 0 && !t1.isMerged && !t2.isMerged && (int)t1.element % 2 == (int)t2.element % 2)
        {
            return t1.element == t2.element ? 1 : -1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Scans adjacent pairs from index 0 toward 3 and performs the first step found, either a shift
    /// into an empty cell or a combine; one call makes exactly one step. For one element, [0,2,0,2]
    /// goes to [2,0,0,2], [2,0,2,0], [2,2,0,0], then [4,0,0,0], and the next call returns false.
    /// </summary>
    private bool MakeOneMoveDownIndex(Tile[] LineOfTiles, Transform[] LineOfTransforms, int index)
    {
        for (int i = 0; i < 3; i++)
        {
            // A shift needs cell i empty and a combine needs both cells filled, so the two never
            // apply to the same pair.
            if (TileMove(LineOfTiles[i], LineOfTiles[i + 1], LineOfTransforms[i], LineOfTransforms[i + 1], index))
                return true;
            switch (checkMerging(LineOfTiles[i], LineOfTiles[i + 1]))
            {
                case 1:
                    StartCoroutine(tileMargeAnimation(LineOfTiles[i], LineOfTiles[i + 1], LineOfTransforms[i], LineOfTransforms[i + 1], index));
                    return true;
                case -1:
                    StartCoroutine(tileReduceAnimation(LineOfTiles[i], LineOfTiles[i + 1], LineOfTransforms[i], LineOfTransforms[i + 1], index));
                    return true;
                default:
                    continue;
            }

        }
        return false;
    }

    /// <summary>
    /// Mirror of MakeOneMoveDownIndex: scans from index 3 toward 1 and pulls tiles toward index 3.
    /// </summary>
    private bool MakeOneMoveUpIndex(Tile[] LineOfTiles, Transform[] LineOfTransforms, int index)
    {
        for (int i = 3; i > 0; i--)
        {
            if (TileMove(LineOfTiles[i], LineOfTiles[i - 1], LineOfTransforms[i], LineOfTransforms[i - 1], index))
                return true;
            switch (checkMerging(LineOfTiles[i], LineOfTiles[i - 1]))
            {
                case 1:
                    StartCoroutine(tileMargeAnimation(LineOfTiles[i], LineOfTiles[i - 1], LineOfTransforms[i], LineOfTransforms[i - 1], index));
                    return true;
                case -1:
                    StartCoroutine(tileReduceAnimation(LineOfTiles[i], LineOfTiles[i - 1], LineOfTransforms[i], LineOfTransforms[i - 1], index));
                    return true;
                default:
                    continue;
            }

        }
        return false;
    }

    /// <summary>
    /// Counts lines that have finished this turn. moveCoroutine resets it to 0 and waits until all
    /// four lines report; the starting value of size means no move is in progress.
    /// </summary>
    int lineMoveFinished = size;
    /// <summary>
    /// One flag per line index, set by the step animation once its data change is applied; the line
    /// coroutine waits on it, then clears it.
    /// </summary>
    bool[] movedCounts = new bool[size];



    /// <summary>
    /// Slides t2's graphic toward t1 for three frames, then moves the data so t1 holds the tile and
    /// t2 is empty.
    /// </summary>
    private IEnumerator tileMoveAnimation(Tile t1, Tile t2, Transform tr1, Transform tr2, int index)
    {
        Vector2 tr2Pos = tr2.position;
        int z1 = tr1.parent.GetSiblingIndex();
        int z2 = tr2.parent.GetSiblingIndex();
        // Raises the moving tile's parent above the target so it is drawn on top while sliding.
        if (z2 < z1)
        {
            tr2.parent.SetSiblingIndex(z1);
        }
        for (int i = 1; i < 4; i++)
        {
            // Each frame interpolates from tr1 to tr2's current position, so with gap d the
            // graphic ends up 0.25d, 0.125d, then 0.09375d from tr1.
            tr2.position = Vector2.Lerp(tr1.position, tr2.position, (float)i / 4);
            yield return null;
        }
        // The graphic snaps back under its own tile before the data moves, leaving every Transform
        // ready for the next step.
        tr2.position = tr2Pos;
        t1.SetUpTile(t2.number, t2.element, t2.isSpecial);
        t2.number = 0;
        movedCounts[index] = true;

    }

    private bool TileMove(Tile t1, Tile t2, Transform tr1, Transform tr2, int index)
    {
        if (t1.number == 0 && t2.number != 0)
        {
            StartCoroutine(tileMoveAnimation(t1, t2, tr1, tr2, index));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Slides t2 into t1 like tileMoveAnimation, then adds t2's number into t1 and empties t2.
    /// </summary>
    private IEnumerator tileMargeAnimation(Tile t1, Tile t2, Transform tr1, Transform tr2, int index)
    {
        Vector2 tr2Pos = tr2.position;
        int z1 = tr1.parent.GetSiblingIndex();
        int z2 = tr2.parent.GetSiblingIndex();
        // Swaps the two parents' draw order so the incoming tile renders above the target.
        if (z2 < z1)
        {
            tr2.parent.SetSiblingIndex(z1);
            tr1.parent.SetSiblingIndex(z2);
        }
        for (int i = 1; i < 4; i++)
        {
            tr2.position = Vector2.Lerp(tr1.position, tr2.position, (float)i / 4);
            yield return null;

        }
        tr2.position = tr2Pos;
        t1.number += t2.number;
        // A combined tile loses special status, so changeElement stops cycling it.
        t1.isSpecial = false;
        t2.number = 0;
        // Blocks t1 from combining again this turn; updateTileMinorDataWaitTime clears it.
        t1.isMerged = true;

        t1.triggerAnimation("Merge");
        GameObject particle = Instantiate(Resources.Load<GameObject>("particle_" + t1.element));
        particle.transform.SetParent(transform);
        particle.transform.position = t1.transform.position;
        // A merge that reaches the level marks t1's element, possibly completing the level.
        if (t1.number >= currLevel)
        {
            fulfillElement(t1);
        }
        if (soundDisplay)
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_merge"), transform.localPosition, 0.7f);
        }

        movedCounts[index] = true;
    }

    /// <summary>
    /// Subtracts the smaller number from the larger; the result keeps the larger tile's element.
    /// </summary>
    private IEnumerator tileReduceAnimation(Tile t1, Tile t2, Transform tr1, Transform tr2, int index)
    {
        Vector2 tr2Pos = tr2.position;
        int z1 = tr1.parent.GetSiblingIndex();
        int z2 = tr2.parent.GetSiblingIndex();
        if (z2 < z1)
        {
            tr2.parent.SetSiblingIndex(z1);
            tr1.parent.SetSiblingIndex(z2);
        }
        for (int i = 1; i < 4; i++)
        {
            tr2.position = Vector2.Lerp(tr1.position, tr2.position, (float)i / 4);
            yield return null;

        }
        tr2.position = tr2Pos;

        // 5 onto 3 leaves 2 of t1's element; 3 onto 5 leaves 2 of t2's element; 4 onto 4 leaves an
        // empty cell.
        if (t1.number > t2.number)
        {
            t1.number -= t2.number;
            t1.isSpecial = false;
        }
        else
        {
            t1.SetUpTile(t2.number - t1.number, t2.element);
        }
        t2.number = 0;
        // An emptied cell is not marked, so it behaves like any other empty cell for the rest of
        // the turn.
        t1.isMerged = t1.number > 0;
        if (t1.number > 0)
        {
            t1.triggerAnimation("Reduce");
        }
        GameObject reduceParticel = Instantiate(Resources.Load<GameObject>("particle_reduce"));
        reduceParticel.transform.SetParent(transform);
        reduceParticel.GetComponent<RectTransform>().position = t1.GetComponent<RectTransform>().position;



        if (soundDisplay)
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_reduce"), transform.localPosition, 0.7f);
        }
        movedCounts[index] = true;
    }

    /// <summary>
    /// Repeats single steps until none applies, waiting for each animation so the next scan sees
    /// settled data; it reports completion even when nothing moved.
    /// </summary>
    private IEnumerator MoveDownIndex(Tile[] LineOfTiles, Transform[] LineOfTransforms, int index)
    {
        while (MakeOneMoveDownIndex(LineOfTiles, LineOfTransforms, index))
        {
            validMove = true;
            while (!movedCounts[index])
            {
                yield return null;
            }
            movedCounts[index] = false;

        }

        lineMoveFinished++;
    }

    private IEnumerator MoveUpIndex(Tile[] LineOfTiles, Transform[] LineOfTransforms, int index)
    {
        while (MakeOneMoveUpIndex(LineOfTiles, LineOfTransforms, index))
        {
            validMove = true;
            while (!movedCounts[index])
            {
                yield return null;
            }
            movedCounts[index] = false;


        }
        lineMoveFinished++;


    }



    /// <summary>
    /// Prepares the board for spawning: clears merge marks, rebuilds EmptyTiles and starts the
    /// element change of every special tile. Returns 1 second when any special exists, enough for
    /// changeElement's 0.5 s delay, otherwise 0.2.
    /// </summary>
    private float updateTileMinorDataWaitTime()
    {
        EmptyTiles.Clear();
        float waitTime = 0.2f;
        for (int i = 0; i < total; i++) //Filling tiles into a list.
        {
            AllTilesArr[i].isMerged = false;
            if (AllTilesArr[i].number == 0)
            {
                EmptyTiles.Add(AllTilesArr[i]);
            }
            else if (AllTilesArr[i].isSpecial)
            {
                waitTime = 1;
                StartCoroutine(changeElement(AllTilesArr[i]));

            }

        }
        return waitTime;

    }

    /// <summary>
    /// Cycles the element by one after the animation delay, wrapping 3 back to 0.
    /// </summary>
    private IEnumerator changeElement(Tile t)
    {
        t.triggerAnimation("ChangeElement");
        yield return new WaitForSeconds(0.5f);
        t.element = (tileElement)(((int)t.element + 1) % 4);
        GameObject particle = Instantiate(Resources.Load<GameObject>("particle_" + t.element));
        particle.transform.SetParent(transform);
        particle.transform.position = t.transform.position;

    }
    /// <summary>
    /// Polls watchedAd and maps the Escape key to closing whichever of the tutorial or menu is
    /// open.
    /// </summary>
    private void Update()
    {
        if (watchedAd)
        {
            watchedAd = false;
            backToLastStepAfterAd();
        }
        if (Input.GetKeyDown(KeyCode.Escape) && !isAnimating)
        {
            if (tutorialScreen.activeSelf)
            {
                StartCoroutine(hideTutorialScreenDelay());
            }
            else if (menuScreen.activeSelf)
            {
                hideMenu();
            }
        }
    }

    /// <summary>
    /// Places one new tile on a random empty cell; does nothing when the board is full.
    /// </summary>
    public void Generate()
    {
        if (EmptyTiles.Count > 0)
        {
            // Integer Random.Range excludes its upper bound, so these give 0..Count-1 and
            // 1..maxNumberRange.
            int emptyIndex = UnityEngine.Random.Range(0, EmptyTiles.Count);
            int newNumber = UnityEngine.Random.Range(0, maxNumberRange) + 1;
            EmptyTiles[emptyIndex].SetUpTile(newNumber, (tileElement)nextElement);
            EmptyTiles[emptyIndex].triggerAnimation("Appear");
            GameObject particle = Instantiate(Resources.Load<GameObject>("particle_appear"));
            particle.transform.SetParent(transform);
            particle.GetComponent<RectTransform>().position = EmptyTiles[emptyIndex].GetComponent<RectTransform>().position;
            // Adding 1 to 3 modulo 4 guarantees the next tile's element differs from this one.
            nextElement = (nextElement + UnityEngine.Random.Range(1, 4)) % 4;
            // A spawn can meet the level on its own, e.g. a 2 when currLevel is 2.
            if (EmptyTiles[emptyIndex].number >= currLevel)
            {
                fulfillElement(EmptyTiles[emptyIndex]);
            }
            // The first seven spawns, including the two opening tiles, are never special; after
            // that each spawn has a 1-in-8 chance.
            if (specialCountDown > 0)
            {
                specialCountDown--;
            }
            else
            {
                int specialCheck = UnityEngine.Random.Range(0, specialProb);
                if (specialCheck == 0)
                {
                    EmptyTiles[emptyIndex].isSpecial = true;
                }
            }
            // Removed last, since the lines above still index into the list.
            EmptyTiles.RemoveAt(emptyIndex);
        }

    }

    /// <summary>
    /// Any empty cell means a move is possible; on a full board only an adjacent pair that could
    /// add or subtract counts. It relies on merge marks already being cleared.
    /// </summary>
    private bool checkIfMovable()
    {

        if (EmptyTiles.Count == 0)
        {
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < 3; j++)
                {

                    if (checkMerging(columns[i][j], columns[i][j + 1]) != 0)
                        return true;
                    if (checkMerging(rows[i][j], rows[i][j + 1]) != 0)
                        return true;
                }
            }
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Counts down once per valid move; at 0 it enables the button and then stays at 0.
    /// </summary>
    private void updateLastStepCount()
    {
        if (lastStepCount > 0)
        {
            lastStepCount--;
            if (lastStepCount == 0)
            {
                lastStepButton.GetChild(0).GetComponent<Text>().text = "Step Back";
                lastStepButton.GetComponent<Button>().interactable = true;
            }
            else
            {
                lastStepButton.GetChild(0).GetComponent<Text>().text = lastStepCount + " Turns Left";
            }
        }
    }

    /// <summary>
    /// Handles one swipe: ignored while isWaiting, otherwise runs all four lines at once and waits
    /// for them to finish.
    /// </summary>
    public IEnumerator moveCoroutine(MoveDirection dir)
    {
        if (!isWaiting)
        {
            validMove = false;
            lineMoveFinished = 0;
            isWaiting = true;
            // Copied into fresh TileData before any line starts, so it holds the pre-move board.
            TileData[] currBoard = new TileData[total];
            for (int i = 0; i < total; i++)
            {
                currBoard[i] = new TileData();
                currBoard[i].element = AllTilesArr[i].element;
                currBoard[i].number = AllTilesArr[i].number;
                currBoard[i].isSpecial = AllTilesArr[i].isSpecial;
            }
            // Target bits and level are also captured before the move, because combines during the
            // move can change them.
            int tempBitField = targetBitField;
            int tempLastStepLevel = currLevel;

            switch (dir)
            {
                case MoveDirection.up:
                    for (int i = 0; i < size; i++)
                    {
                        StartCoroutine(MoveDownIndex(columns[i], columnsTrans[i], i));
                    }
                    break;
                case MoveDirection.down:
                    for (int i = 0; i < size; i++)
                    {
                        StartCoroutine(MoveUpIndex(columns[i], columnsTrans[i], i));
                    }
                    break;
                case MoveDirection.left:
                    for (int i = 0; i < size; i++)
                    {
                        StartCoroutine(MoveDownIndex(rows[i], rowsTrans[i], i));
                    }
                    break;
                case MoveDirection.right:
                    for (int i = 0; i < size; i++)
                    {
                        StartCoroutine(MoveUpIndex(rows[i], rowsTrans[i], i));
                    }
                    break;
            }

            // Each line coroutine adds one on completion, so this waits until all four report.
            while (lineMoveFinished != size)
            {
                yield return null;
            }

            if (validMove)
            {
                // Only a move that changed the board replaces the saved step-back state.
                for (int i = 0; i < total; i++)
                {
                    LastStepTilesArr[i].element = currBoard[i].element;
                    LastStepTilesArr[i].number = currBoard[i].number;
                    LastStepTilesArr[i].isSpecial = currBoard[i].isSpecial;
                }
                // Order matters: EmptyTiles must be rebuilt before Generate, and Generate must run
                // before checkIfMovable judges the full board.
                yield return new WaitForSeconds(updateTileMinorDataWaitTime());
                moveUpdate();
                Generate();
                updateLastStepCount();
                lastStepTargetBitField = tempBitField;
                lastStepLevel = tempLastStepLevel;
                if (!checkIfMovable())
                {
                    gameOver();
                }
            }
            // isWaiting is cleared even when nothing moved, so a blocked swipe simply reopens
            // input.
            yield return new WaitForSeconds(0.3f);
            isWaiting = false;
        }
    }

    /// <summary>
    /// Stops the coroutines running on this component, then plays the end sequence; it does not
    /// clear isWaiting, and restartGameBtn reloads the scene.
    /// </summary>
    private void gameOver()
    {
        StopAllCoroutines();
        StartCoroutine(gameOverCoroutine());
    }

    /// <summary>
    /// One particle per cell, 0.1 s apart (about 1.6 s), then a 1-second pause before the game-over
    /// screen appears.
    /// </summary>
    private IEnumerator gameOverCoroutine()
    {
        for (int i = 0; i < total; i++)
        {
            yield return new WaitForSeconds(0.1f);
            GameObject reduceParticel = Instantiate(Resources.Load<GameObject>("particle_reduce"));
            reduceParticel.transform.SetParent(transform);
            reduceParticel.GetComponent<RectTransform>().position = AllTilesArr[i].GetComponent<RectTransform>().position;
            if (soundDisplay)
            {
                AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_reduce"), transform.localPosition, 0.5f);
            }
        }
        yield return new WaitForSeconds(1);


        gameOverScreen.SetActive(true);
        restartBtn.SetActive(true);
        gameTitle.SetActive(false);
        restartBtnAnim.SetTrigger("GameOver");

    }


    public void restartGameBtn()
    {
        StartCoroutine(restartGameDelay());
    }

    /// <summary>
    /// isAnimating stays true until the scene reloads, so Escape and screen buttons are ignored
    /// meanwhile.
    /// </summary>
    private IEnumerator restartGameDelay()
    {
        isAnimating = true;
        if (soundDisplay)
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_close_menu"), transform.localPosition, 0.7f);
        }
        yield return new WaitForSeconds(TranslateFilter.ins.WaitFadeIn());
        SceneManager.LoadScene("game");
    }

    private void moveUpdate()
    {
        moveCount++;

        moveCountText.text = moveCount.ToString();
    }

    /// <summary>
    /// Starts the next level, set to the smallest per-element maximum plus one. With maxima
    /// {5,3,4,3}, the new level is 4; elements 1 and 3 are dimmed, while 0 and 2 keep their bits
    /// (targetBitField 5).
    /// </summary>
    private void updateMission()
    {
        targetBitField = 0;


        int minNum = maxElementArr[0];
        int minIndex = 0;
        for (int i = 1; i < 4; i++)
        {
            if (maxElementArr[i] < minNum)
            {
                minNum = maxElementArr[i];
                minIndex = i;
            }

        }
        currLevel = minNum + 1;
        missionTrans.GetChild(0).GetComponent<Text>().text = "Lv." + currLevel;

        for (int i = 0; i < 4; i++)
        {
            // Elements tied at the minimum must be reached again, while the others already hold a
            // number above the old minimum.
            if (maxElementArr[i] == minNum)
            {
                crystalBar.GetChild(i).GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f);
            }
            else
            {
                targetBitField |= (1 << i);
                crystalBar.GetChild(i).GetComponent<Image>().color = Color.white;
            }
            GameObject particle = Instantiate(Resources.Load<GameObject>("particle_" + (tileElement)i));
            particle.transform.SetParent(transform);
            particle.GetComponent<RectTransform>().position = crystalBar.GetChild(i).GetComponent<RectTransform>().position;
        }

        // The stored record is the level just completed (currLevel - 1); a new record of 8 widens
        // spawns to 1..3.
        if (!PlayerPrefs.HasKey("BestRecord") || PlayerPrefs.GetInt("BestRecord") < currLevel - 1)
        {
            bestLevel = currLevel - 1;
            PlayerPrefs.SetInt("BestRecord", bestLevel);
            bestRecordText.text = "Lv." + bestLevel;
            maxNumberRange = bestLevel / 4 + 1;
        }
        if (soundDisplay)
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_level_up"), transform.localPosition, 1f);
        }

    }

    /// <summary>
    /// Toggles sound and saves the choice, which StartGame reads back on the next launch.
    /// </summary>
    public void soundSwitch()
    {
        soundDisplay = !soundDisplay;
        PlayerPrefs.SetInt("sound", soundDisplay ? 1 : 0);
        soundImage.sprite = Resources.Load<Sprite>(soundDisplay ? "UI_Icon_SoundOn" : "UI_Icon_SoundOff");

    }

    public void displayTutorialScreen()
    {
        if (!isAnimating)
        {
            StartCoroutine(displayTutorialScreenDelay());
        }
    }

    /// <summary>
    /// Fades in, shows the tutorial, then fades out; isAnimating covers the whole transition.
    /// </summary>
    private IEnumerator displayTutorialScreenDelay()
    {
        isAnimating = true;
        if (soundDisplay)
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_start_menu"), transform.localPosition, 0.7f);
        }
        yield return new WaitForSeconds(TranslateFilter.ins.WaitFadeIn());
        tutorialScreen.SetActive(true);
        yield return new WaitForSeconds(TranslateFilter.ins.WaitFadeOut());
        isAnimating = false;

    }

    public void hideTutorialScreen()
    {
        if (!isAnimating)
        {
            StartCoroutine(hideTutorialScreenDelay());
        }

    }

    /// <summary>
    /// On first completion it marks the tutorial as seen and calls Start, which runs StartGame
    /// again and builds the board; later closings only fade back.
    /// </summary>
    private IEnumerator hideTutorialScreenDelay()
    {
        isAnimating = true;
        if (soundDisplay)
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_close_menu"), transform.localPosition, 0.7f);
        }
        yield return new WaitForSeconds(TranslateFilter.ins.WaitFadeIn());
        tutorialScreen.SetActive(false);
        if (PlayerPrefs.GetInt("tutorial", 0) == 0)
        {
            PlayerPrefs.SetInt("tutorial", 1);
            Start();
        }
        else
        {
            yield return new WaitForSeconds(TranslateFilter.ins.WaitFadeOut());
        }
        isAnimating = false;

    }

    /// <summary>
    /// Holding isWaiting keeps swipes and step-back off while the menu is open; waitForCloseMenu
    /// releases it.
    /// </summary>
    public void displayMenu()
    {
        if (!isWaiting)
        {
            isWaiting = true;
            menuScreen.SetActive(true);
            gameTitle.SetActive(false);
            if (soundDisplay)
            {
                AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_start_menu"), transform.localPosition, 0.7f);
            }
        }


    }

    /// <summary>
    /// Plays every menu button's hide animation and closes the menu after the delay in
    /// waitForCloseMenu.
    /// </summary>
    public void hideMenu()
    {
        if (isAnimating)
        {
            return;
        }
        isAnimating = true;
        for (int i = 0; i < menuAnims.Length; i++)
        {
            menuAnims[i].Play("ButtonHide");
        }
        if (soundDisplay)
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>("se_close_menu"), transform.localPosition, 0.7f);
        }
        StartCoroutine(waitForCloseMenu());
    }

    /// <summary>
    /// The 0.4 s wait lets the hide animations play before the menu is deactivated and input
    /// reopens.
    /// </summary>
    private IEnumerator waitForCloseMenu()
    {
        yield return new WaitForSeconds(0.4f);
        isWaiting = false;
        menuScreen.SetActive(false);
        gameTitle.SetActive(true);
        isAnimating = false;
    }
}
