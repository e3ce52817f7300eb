/*
 * End-to-end xUnit tests of the game, driven through Play's helpers and the same commands that
 * Program accepts. Each test starts a game, usually sets the board with row strings and acts. It
 * then checks the printed cells, the labels, the PlayerPrefs values and the recorded sounds. In a
 * row string, cells are separated by commas and written as "number element", with "." for empty
 * and "*" for special. The last test checks MultiKeyDictionary on its own.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class GameTests
{
    [Theory]
    [InlineData("closetutorial")]
    [InlineData("esc")]
    public void FirstStartShowsTheTutorialAndClosingItStartsPlay(string close)
    {
        // Both the close button and Escape must leave the board with exactly two spawned tiles and
        // store tutorial as 1.
        NewGame(tutorialSeen: false);
        Assert.True(gm.tutorialScreen.activeSelf);
        Assert.Equal(16, Shown().Count(c => c == "."));

        Do(close);
        Assert.False(gm.tutorialScreen.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("tutorial"));
        Assert.Equal("-", gm.bestRecordText.text);
        Assert.Equal(2, Shown().Count(c => c != "."));
    }

    [Fact]
    public void ArrowKeyMoveSlidesMergesAndCancelsOnceATileAndCountsOne()
    {
        NewGame();
        // Traced left move: row 0 merges 2+2 fire into 4 and slides the 4 fire beside it. In row
        // 1, water 3 minus fire 1 leaves 2 water. In row 2, earth 2 minus wind 1 leaves 1 earth.
        // In row 3, the equal opposites 2 fire and 2 water cancel to empty. That is one merge
        // sound and three reduce sounds.
        Set("2 fire,2 fire,4 fire,.", "3 water,1 fire,.,.", ".,1 wind,2 earth,.", "2 fire,2 water,.,.");
        Do("left");
        AssertMoved("4 fire,4 fire,.,.", "2 water,.,.,.", "1 earth,.,.,.", ".,.,.,.");
        Assert.Equal("1", gm.moveCountText.text);
        Assert.Equal("4 Turns Left", StepBackText);
        Assert.Equal(new[] { "se_merge", "se_reduce", "se_reduce", "se_reduce" }, AudioSource.played.OrderBy(s => s));

        // A tile that slides into a cell that an equal cancel emptied can still merge there.
        Set("1 fire", "1 water", "1 fire", "1 fire");
        // Column 0 moved up: the fire and water at the top cancel, then the two fires below merge
        // into 2 fire in row 0.
        Do("up");
        AssertMoved("2 fire");

        // A key held for two seconds moves once.
        Set(".,.,.,1 fire");
        // 120 frames is two seconds at 60 frames a second. GetKeyDown is true only on the first
        // frame, so the count goes to 3: left, up and this move.
        Engine.Press(KeyCode.LeftArrow, 120);
        Engine.Run(3);
        AssertMoved("1 fire");
        Assert.Equal("3", gm.moveCountText.text);
    }

    [Fact]
    public void MoveThatChangesNothingSpawnsAndCountsNothing()
    {
        NewGame();
        // Fire and wind differ in parity, so they neither cancel nor merge. Nothing moves up, so
        // the count stays 0 and the step-back label stays at 5.
        Set("1 fire,1 wind", "1 wind");
        Do("up");
        AssertBoard("1 fire,1 wind", "1 wind");
        Assert.Equal("0", gm.moveCountText.text);
        Assert.Equal("5 Turns Left", StepBackText);
    }

    /// <summary>
    /// The tile starts in cell 5 (row 1, column 1). Mouse y grows upward, so dy 300 goes to cell 1
    /// and dy -300 to cell 13. (300, -100) is about 18 degrees off right and still moves right.
    /// (200, 200) lies at 45 degrees and the 90-pixel swipe counts as a tap, so both leave the tile
    /// in cell 5 with no move counted.
    /// </summary>
    [Theory]
    [InlineData(300, 0, 7)]
    [InlineData(300, -100, 7)]
    [InlineData(-100, 300, 1)]
    [InlineData(0, -300, 13)]
    [InlineData(-300, 30, 4)]
    [InlineData(-300, -30, 4)]
    [InlineData(90, 0, 5)]
    [InlineData(200, 200, 5)]
    [InlineData(-200, -200, 5)]
    public void SwipeMovesByThirtyDegreeBinsAndTapsAndDiagonalsMoveNothing(int dx, int dy, int cell)
    {
        NewGame();
        Set(".", ".,1 fire");
        Do($"swipe 500 500 {500 + dx} {500 + dy}");
        Assert.Equal("1 fire", Shown()[cell]);
        Assert.Equal(cell == 5 ? "0" : "1", gm.moveCountText.text);
    }

    [Fact]
    public void FourLitElementsRaiseTheLevelAboveTheLowestBestAndSaveTheBest()
    {
        NewGame();
        Set("4 fire,4 fire", "3 wind,2 wind", "3 water,2 water", "3 earth,2 earth");
        Do("left");
        // After the move only fire stays lit, the level reads 6, and 5 is both saved and shown as
        // the best.
        Assert.Equal("Lv.6", Level);
        Assert.Equal("fire", Crystals);
        Assert.Equal(5, PlayerPrefs.GetInt("BestRecord"));
        Assert.Equal("Lv.5", gm.bestRecordText.text);
    }

    [Fact]
    public void TheBestRecordWidensTheSpawnRange()
    {
        // With a best of 400, both opening spawns fall in 1 to 101 and at least one is above 1.
        NewGame(best: 400);
        Assert.Equal("Lv.400", gm.bestRecordText.text);
        var spawned = GameScene.cells.Where(c => c.number > 0).Select(c => c.number).ToList();
        Assert.Equal(2, spawned.Count);
        Assert.Contains(spawned, n => n > 1);
        Assert.All(spawned, n => Assert.InRange(n, 1, 101));
    }

    [Fact]
    public void SpecialTilesSpawnAfterTheFirstSevenAndCycleTheirElementUntilAMergeClearsIt()
    {
        // Seed 2 makes the spawn sequence repeat. The first five moves must give no special tile,
        // and some move out of forty must.
        NewGame(seed: 2);
        var special = new System.Collections.Generic.List<bool>();
        for (int i = 0; i < 40; i++)
        {
            Set("1 fire");
            Do("right");
            special.Add(GameScene.cells.Any(c => c.isSpecial && c.number > 0));
        }
        Assert.DoesNotContain(true, special.Take(5));
        Assert.Contains(true, special);

        // Traced: earth* moves to fire* while keeping its mark, the two waters merge into an
        // unmarked 2 water, and the lone fire slides to column 0.
        Set("1 earth*", "1 water*,1 water", ".", ".,.,.,1 fire");
        Do("left");
        AssertMoved("1 fire*", "2 water", ".", "1 fire");
    }

    [Theory]
    [InlineData("stepback")]
    [InlineData("stepback-ad")]
    public void StepBackRestoresTheBoardLitElementsAndLevelThenCountsTenTurns(string command)
    {
        NewGame();
        // Four counted moves leave 1 turn; the fifth turns the label into "Step Back" and makes
        // the button usable.
        CountedMoves(4);
        Assert.Equal("1 Turns Left", StepBackText);
        CountedMoves(1);
        Assert.Equal("Step Back", StepBackText);
        Assert.True(StepBackInteractable);
        string crystals = Crystals, level = Level;
        string[] before = { "4 fire,4 fire", "3 wind,2 wind", "3 water,2 water", "3 earth,2 earth" };
        Set(before);
        Do("left");
        Assert.Equal("Lv.6", Level);

        // Both commands restore the board from before the level-raising move, along with the level
        // and the crystals, and reset the countdown to 10.
        Do(command);
        AssertBoard(before);
        Assert.Equal(level, Level);
        Assert.Equal(crystals, Crystals);
        Assert.Equal("10 Turns Left", StepBackText);
        Assert.False(StepBackInteractable);
        CountedMoves(9);
        Assert.False(StepBackInteractable);
        CountedMoves(1);
        Assert.True(StepBackInteractable);

        // Another step back after the ten turns restores the board from before the latest move.
        Set("1 fire");
        Do("right");
        Do(command);
        AssertBoard("1 fire");
    }

    [Fact]
    public void GameOverComesOnlyWhenNoNeighboursCanMergeOrCancelAndThenBlocksInput()
    {
        // Right leaves cell 0 to the spawn, beside two winds: a fire or water spawn locks the board,
        // a wind or earth one can cancel.
        bool locked = false, movable = false;
        // Tries up to 19 seeds until both outcomes of the cell-0 spawn have been seen.
        for (int seed = 1; seed < 20 && !(locked && movable); seed++)
        {
            NewGame(seed: seed);
            CountedMoves(5);
            Set("1 wind,1 fire,1 wind,.", "1 wind,1 fire,1 wind,1 fire", "1 fire,1 wind,1 fire,1 wind", "1 wind,1 fire,1 wind,1 fire");
            AudioSource.played.Clear();
            Do("right", 5);
            // Fire (0) and water (2) have even values; the test expects exactly those spawns to
            // end the game.
            bool over = (int)GameScene.cells[0].element % 2 == 0;
            Assert.Equal(over, gm.gameOverScreen.activeSelf);
            locked |= over;
            movable |= !over;
            if (!over) continue;
            Assert.True(gm.restartBtn.activeSelf);
            Assert.Equal("GameOver", gm.restartBtnAnim.state);
            Assert.Equal(16, AudioSource.played.Count(s => s == "se_reduce"));

            // Emptying a cell and running a frame changes the printed board; the move, step back
            // and menu commands after it must still change nothing.
            GameScene.cells[3].number = 0;
            Engine.Frame();
            var board = Shown();
            Do("right");
            Do("stepback");
            Do("menu");
            Assert.Equal(board, Shown());
            Assert.False(gm.menuScreen.activeSelf);
        }
        Assert.True(locked && movable);
    }

    [Fact]
    public void RestartLoadsTheSceneAgainKeepingTheBestAndTheWipe()
    {
        NewGame(best: 3);
        var filter = TranslateFilter.ins;
        Do("up");
        Do("restart");
        Assert.Equal("0", gm.moveCountText.text);
        Assert.Equal("Lv.3", gm.bestRecordText.text);
        Assert.False(gm.tutorialScreen.activeSelf);
        Assert.Equal(2, Shown().Count(c => c != "."));
        // The restart keeps the same TranslateFilter alive, and a second one made after it is
        // destroyed as soon as it wakes. AddComponent wakes it at once here because no scene is
        // being built.
        Assert.Same(filter, TranslateFilter.ins);
        Assert.True(filter);
        Assert.False(new GameObject("TranslateFilter").AddComponent<TranslateFilter>());
    }

    [Theory]
    [InlineData("closemenu")]
    [InlineData("esc")]
    public void OpenMenuBlocksMovesAndStepBack(string close)
    {
        NewGame();
        CountedMoves(5);
        Set("1 wind");
        Do("menu");
        Assert.True(gm.menuScreen.activeSelf);
        // With the menu open, both step back and a move are ignored; the board moves only after it
        // closes.
        Do("stepback");
        Do("right");
        AssertBoard("1 wind");
        Do(close);
        Assert.False(gm.menuScreen.activeSelf);
        Do("right");
        AssertMoved(".,.,.,1 wind");
    }

    [Fact]
    public void SoundSwitchTogglesThePrefTheIconAndEverySound()
    {
        NewGame();
        // While sound is off, the merge and the menu opening record no sounds at all.
        Do("sound");
        Assert.Equal(0, PlayerPrefs.GetInt("sound"));
        Assert.Equal("UI_Icon_SoundOff", gm.soundImage.sprite.name);
        Set("1 fire,1 fire");
        Do("left");
        Do("menu");
        Assert.Empty(AudioSource.played);

        Do("sound");
        Assert.Equal(1, PlayerPrefs.GetInt("sound"));
        Assert.Equal("UI_Icon_SoundOn", gm.soundImage.sprite.name);
        Do("closemenu");
        // Only the menu closing is recorded; turning sound on records nothing.
        Assert.Equal(new[] { "se_close_menu" }, AudioSource.played);
    }

    [Fact]
    public void TutorialFromTheMenuShowsAndHidesBehindWipes()
    {
        NewGame();
        var board = Shown();
        var lines = TranslateFilter.ins.Container.transform;
        // One character per wipe line: the character at index 15 of its clip name, or "-" when the
        // line is hidden.
        string Clips() => string.Concat(Enumerable.Range(0, 11).Select(i => lines.GetChild(i).gameObject.activeSelf ? lines.GetChild(i).GetComponent<Animation>().clip[15..16] : "-"));

        Assert.True(Program.Command("tutorial"));
        Assert.Equal("I---------I", Clips());
        while (!gm.tutorialScreen.activeSelf) Engine.Frame();
        Assert.Equal("IIIIIOIIIII", Clips());
        // Three seconds after the tutorial appears, every line is hidden and the container itself
        // is inactive.
        Engine.Run(3);
        Assert.Equal("-----------", Clips());
        Assert.False(lines.gameObject.activeSelf);

        Do("closetutorial");
        Assert.False(gm.tutorialScreen.activeSelf);
        Assert.Equal(board, Shown());
        Assert.Equal(new[] { "se_start_menu", "se_close_menu" }, AudioSource.played);
    }

    [Fact]
    public void EffectRemovesItselfLifeTimeSecondsAfterItStarts()
    {
        NewGame();
        var effect = Object.Instantiate(Resources.Load<GameObject>("particle_appear"));
        effect.GetComponent<SelfRemoveScript>().lifeTime = 0.5f;
        // 0.45 s is 27 frames and 0.1 s is 6 more, so removal must land between 0.45 and 0.55 s.
        // lifeTime is set after Awake but before the Start of the next frame.
        Engine.Run(0.45f);
        Assert.True(effect);
        Engine.Run(0.1f);
        Assert.False(effect);
    }

    [Fact]
    public void TileShowsItsElementAndNumberAndNothingAtZero()
    {
        NewGame();
        Set("3 water");
        // One frame lets Tile.Update copy the fields into the picture and label.
        Engine.Frame();
        var picture = GameScene.cells[0].transform.GetChild(0).GetComponent<UnityEngine.UI.Image>();
        Assert.Equal("water", picture.sprite.name);
        Assert.Equal("3", Text(picture.transform.GetChild(0)));
        Assert.False(GameScene.cells[1].transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().enabled);
        Assert.Equal("", Text(GameScene.cells[1].transform.GetChild(0).GetChild(0)));

        var style = TileStyleHolder.Instance;
        // A second holder destroys itself on waking, and Instance still points at the first.
        Assert.False(new GameObject("TileStyleHolder").AddComponent<TileStyleHolder>());
        Assert.Same(style, TileStyleHolder.Instance);
    }

    [Fact]
    public void MultiKeyDictionaryInsertsOnReadingAMissingFirstKeyOnly()
    {
        var dictionary = new MultiKeyDictionary<string, int, string>();
        // ContainsKey does not insert. Reading a missing first key through the indexer adds an
        // empty inner dictionary, so the count becomes 2 after "b" is read.
        Assert.False(dictionary.ContainsKey("a", 1));
        Assert.Empty(dictionary);
        dictionary["a"][1] = "x";
        Assert.True(dictionary.ContainsKey("a", 1));
        Assert.False(dictionary.ContainsKey("a", 2));
        Assert.Empty(dictionary["b"]);
        Assert.Equal(2, dictionary.Count);
    }
}
