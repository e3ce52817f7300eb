using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the scene that example/ builds, with the host's own commands.</summary>
static class Play
{
    public static GameManager gm => GameManager.ins;

    public static void NewGame(bool tutorialSeen = true, int seed = 1, int best = -1)
    {
        PlayerPrefs.DeleteAll();
        if (tutorialSeen) PlayerPrefs.SetInt("tutorial", 1);
        if (best >= 0) PlayerPrefs.SetInt("BestRecord", best);
        UnityEngine.Random.InitState(seed);
        GameScene.Register();
        SceneManager.LoadScene("game");
        Engine.Run(3);
        AudioSource.played.Clear();
    }

    public static void Do(string command, float seconds = 3)
    {
        Assert.True(Program.Command(command));
        Engine.Run(seconds);
    }

    /// <summary>Cells in scene order from rows of comma-separated cells: "2 fire", "1 wind*" (special) or "."; the rest empty.</summary>
    public static string[] Cells(params string[] rows)
    {
        var cells = rows.SelectMany(row => row.Split(',').Concat(Enumerable.Repeat(".", 4)).Take(4)).Select(c => c.Trim()).ToList();
        return cells.Concat(Enumerable.Repeat(".", 16 - cells.Count)).ToArray();
    }

    public static void Set(params string[] rows)
    {
        var cells = Cells(rows);
        for (int i = 0; i < 16; i++)
        {
            var words = cells[i].TrimEnd('*').Split(' ');
            GameScene.cells[i].SetUpTile(words[0] == "." ? 0 : int.Parse(words[0]), words[0] == "." ? 0 : System.Enum.Parse<tileElement>(words[1]), cells[i].EndsWith("*"));
        }
    }

    /// <summary>What the cells' pictures show, in scene order.</summary>
    public static string[] Shown() => GameScene.cells.Select(c => Program.Cell(c).Trim()).ToArray();

    public static void AssertBoard(params string[] rows) => Assert.Equal(Cells(rows), Shown());

    /// <summary>The board as expected, but for the one tile spawned on a cell expected empty.</summary>
    public static void AssertMoved(params string[] rows)
    {
        var expected = Cells(rows);
        var shown = Shown();
        var spawned = Enumerable.Range(0, 16).Where(i => expected[i] != shown[i]).ToList();
        Assert.True(spawned.Count == 1 && expected[spawned[0]] == ".", string.Join(",", shown));
    }

    public static string Text(Transform t) => t.GetComponent<Text>().text;

    public static string Level => Text(gm.missionTrans.GetChild(0));

    public static string StepBackText => Text(gm.lastStepButton.GetChild(0));

    public static bool StepBackInteractable => gm.lastStepButton.GetComponent<Button>().interactable;

    /// <summary>The lit elements of the crystal bar.</summary>
    public static string Crystals => string.Join(" ", Enumerable.Range(0, 4).Select(i => gm.crystalBar.GetChild(i))
        .Where(c => c.GetComponent<Image>().color.Equals(Color.white)).Select(c => c.gameObject.name));

    /// <summary>Moves that each change the board, so each counts.</summary>
    public static void CountedMoves(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Set("1 fire");
            Do("right");
        }
    }
}
