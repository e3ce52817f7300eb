// Console host: stands in for the Unity player. It loads the scene "game" on the engine stand-in,
// then takes one command a line from standard input, runs three seconds of game time after each
// and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Printed whenever Command rejects a line; no frames run then.
    /// </summary>
    const string Commands = "commands: up, down, left, right, swipe x1 y1 x2 y2, esc, stepback, stepback-ad, menu, closemenu, sound, tutorial, closetutorial, restart";

    /// <summary>
    /// Only one-word lines are looked up here; each maps to a key pressed for one frame.
    /// </summary>
    static Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode>
    {
        { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow }, { "esc", KeyCode.Escape }
    };

    public static void Main(string[] args)
    {
        // "--seed n" reseeds UnityEngine.Random so that spawns repeat from run to run. Any other
        // arguments are ignored, and a non-numeric n makes int.Parse throw.
        if (args.Length == 2 && args[0] == "--seed") UnityEngine.Random.InitState(int.Parse(args[1]));
        GameScene.Register();
        // LoadScene only records the name. The first frame of Run builds the scene, and the same
        // frame wakes and starts its behaviours, so Show has a board to print after the 180
        // frames.
        SceneManager.LoadScene("game");
        Engine.Run(3);
        Console.WriteLine(Show());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // After an accepted command, three seconds (180 frames) run so that animations,
            // coroutines and wipes settle before printing.
            if (Command(line))
            {
                Engine.Run(3);
                Console.WriteLine(Show());
            }
            else Console.WriteLine(Commands);
        }
    }

    /// <summary>A key held for one frame, a swipe, or a press of the button that the scene wires to it.</summary>
    public static bool Command(string line)
    {
        // Empty entries are dropped, so extra spaces are harmless. A blank line gives zero words,
        // misses every branch below and returns false at the length check.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var gm = GameManager.ins;
        // Read before acting: a step-back command while the button is not interactable is accepted
        // but does nothing, as a real disabled button would.
        bool stepBack = gm.lastStepButton.GetComponent<Button>().interactable;
        // Non-numbers become int.MinValue as a marker, so "swipe 1 a 3 4" is rejected. A literal
        // -2147483648 is rejected the same way.
        int[] xy = words.Skip(1).Select(w => int.TryParse(w, out int v) ? v : int.MinValue).ToArray();
        if (words.Length == 1 && keys.TryGetValue(words[0], out KeyCode key)) Engine.Press(key);
        else if (words.Length == 5 && words[0] == "swipe" && !xy.Contains(int.MinValue))
        {
            // The handlers get an empty PointerEventData, so the swipe's two ends reach
            // InputManager only through Input.mousePosition, set before each call.
            var input = gm.GetComponent<InputManager>();
            Input.mousePosition = new Vector3(xy[0], xy[1]);
            input.OnPointerDown(new PointerEventData());
            Input.mousePosition = new Vector3(xy[2], xy[3]);
            input.OnPointerUp(new PointerEventData());
        }
        else if (words.Length != 1) return false;
        else switch (words[0])
        {
            case "stepback": if (stepBack) gm.backToLastStep(); break;
            case "stepback-ad": if (stepBack) gm.backToLastStepBeforeAd(); break;
            case "menu": gm.displayMenu(); break;
            // The close commands act only while their screen is open, matching a button that
            // exists only on that screen. The line is still accepted, so frames run either way.
            case "closemenu": if (gm.menuScreen.activeSelf) gm.hideMenu(); break;
            case "sound": gm.soundSwitch(); break;
            case "tutorial": gm.displayTutorialScreen(); break;
            case "closetutorial": if (gm.tutorialScreen.activeSelf) gm.hideTutorialScreen(); break;
            case "restart": gm.restartGameBtn(); break;
            default: return false;
        }
        return true;
    }

    /// <summary>The screen as text; the sounds are those played since the last call.</summary>
    public static string Show()
    {
        var gm = GameManager.ins;
        // The first four crystal-bar children, one per element in tileElement order.
        var crystals = Enumerable.Range(0, 4).Select(i => gm.crystalBar.GetChild(i));
        // Names of the overlays that are active now, in this fixed order; when none is active, the
        // line shows "game".
        var screens = new[] { gm.tutorialScreen, gm.menuScreen, gm.gameOverScreen, gm.restartBtn }.Where(s => s.activeSelf).Select(s => s.name);
        var lines = TranslateFilter.ins.Container.transform;
        // Counts the GameManager object's direct children that have a live SelfRemoveScript. A
        // destroyed one is false through Object's bool conversion, so it drops out.
        int effects = Enumerable.Range(0, gm.transform.childCount).Count(i => gm.transform.GetChild(i).GetComponent<SelfRemoveScript>());
        var text = new List<string>
        {
            $"{gm.missionTrans.GetChild(0).GetComponent<Text>().text}   moves {gm.moveCountText.text}   best {gm.bestRecordText.text}",
            "crystals: " + string.Join(" ", crystals.Select(c => c.GetComponent<Image>().color.Equals(Color.white) ? c.gameObject.name : "-"))
        };
        // Four rows of four cells, taken from GameScene.cells in scene order.
        for (int row = 0; row < 4; row++) text.Add(string.Concat(GameScene.cells.Skip(row * 4).Take(4).Select(Cell)));
        text.Add($"step back: {gm.lastStepButton.GetChild(0).GetComponent<Text>().text} ({(gm.lastStepButton.GetComponent<Button>().interactable ? "interactable" : "not interactable")})");
        // The restart animator's state stays null, shown as "-", until something triggers or plays
        // it.
        text.Add($"up: {string.Join(" ", screens.DefaultIfEmpty("game"))}   restart button: {gm.restartBtnAnim.state ?? "-"}   sound icon: {gm.soundImage.sprite?.name ?? "-"}");
        text.Add($"wipe: {Enumerable.Range(0, lines.childCount).Count(i => lines.GetChild(i).gameObject.activeSelf)} of {lines.childCount} lines shown   effects alive: {effects}");
        text.Add("sounds: " + string.Join(" ", AudioSource.played));
        // Clearing here limits each printout to the sounds since the previous Show. Tests that
        // read AudioSource.played directly see the same list.
        AudioSource.played.Clear();
        return string.Join("\n", text) + "\n";
    }

    public static string Cell(Tile tile)
    {
        var picture = tile.transform.GetChild(0).GetComponent<Image>();
        string number = picture.transform.GetChild(0).GetComponent<Text>().text;
        // For example, number 12, sprite "earth" and special give "12 earth*" (9 characters),
        // padded to 11. A hidden picture prints "." padded the same way. Tile.Update sets the
        // picture, so a field changed since the last frame is not shown until the next frame.
        return (picture.enabled ? $"{number} {picture.sprite.name}{(tile.isSpecial ? "*" : "")}" : ".").PadRight(11);
    }
}
