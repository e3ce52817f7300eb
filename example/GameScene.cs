// The host's part of the scene "game": the objects and inspector wiring that the scripts reach,
// and the prefabs that they load by name, as blank placeholders. Engine scenes are not written.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Register has to run before SceneManager.LoadScene("game") takes effect, because Engine.Frame
/// looks the builder up by name. Build then runs inside each scene load, after the old scene's
/// unkept objects are destroyed, so every restart rebuilds this whole tree.
/// </summary>
public static class GameScene
{
    /// <summary>The 16 cells in scene order; the moves reorder puzzleBackgroundTran's children.</summary>
    public static Tile[] cells = new Tile[16];

    /// <summary>
    /// The tileElement names in declaration order (fire, wind, water, earth). The effect prefabs,
    /// the tile sprites and the crystal-bar children are all named and ordered from this array, so
    /// index i in each belongs to element value i.
    /// </summary>
    static string[] elements = System.Enum.GetNames(typeof(tileElement));

    public static void Register()
    {
        // Registering a GameObject as an asset takes its whole tree out of the live object list,
        // so it never updates and only serves as a prefab for Instantiate; the Particle Ball child
        // is copied along with it.
        var particles = new GameObject("Particle System");
        particles.AddComponent<ParticleSystem>();
        Child("Particle Ball", particles.transform).AddComponent<ParticleSystem>();
        Engine.RegisterAsset("Particle System", particles);
        // Gives six prefabs: one per element plus appear and reduce. Each carries
        // SelfRemoveScript, which Program.Show uses to count live effects.
        foreach (var effect in elements.Select(e => "particle_" + e).Concat(new[] { "particle_appear", "particle_reduce" }))
        {
            var prefab = new GameObject(effect);
            prefab.AddComponent<SelfRemoveScript>();
            Engine.RegisterAsset(effect, prefab);
        }
        var line = new GameObject("TranslateFilterLine");
        line.AddComponent<Animation>();
        Engine.RegisterAsset("TranslateFilterLine", line);
        // Only the builder is stored here; it runs on the first Engine.Frame after LoadScene.
        Engine.RegisterScene("game", Build);
    }

    /// <summary>
    /// Builds the whole scene. Build runs while Engine.building is set, so Awake is deferred, and
    /// an object made inactive here is already hidden when its first frame runs.
    /// </summary>
    static GameObject Child(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, Transform parent, string text)
    {
        var label = Child(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static void Build()
    {
        var filter = new GameObject("TranslateFilter").AddComponent<TranslateFilter>();
        filter.Container = Child("Container", filter.transform);
        // Gives one blank sprite per element, named after it, so Program.Cell can print a tile's
        // element from its sprite name.
        new GameObject("TileStyleHolder").AddComponent<TileStyleHolder>().ElementImages = elements.Select(e => new Sprite { name = e }).ToArray();
        new GameObject("AdInterstitial").AddComponent<AdInterstitial>();

        var canvas = new GameObject("Canvas").transform;
        // InputManager shares the GameManager object, which is how Program.Command finds it for
        // swipes.
        var gm = Child("GameManager", canvas).AddComponent<GameManager>();
        gm.gameObject.AddComponent<InputManager>();
        gm.puzzleBackgroundTran = Child("PuzzleBackground", canvas).transform;
        // Each cell gets child 0 Picture (Image, Animator) and, under it, child 0 Number.
        // Tile.Update and Program.Cell both reach these by child index, so the order must stay.
        for (int i = 0; i < cells.Length; i++)
        {
            cells[i] = Child("Tile" + i, gm.puzzleBackgroundTran).AddComponent<Tile>();
            var picture = Child("Picture", cells[i].transform);
            picture.AddComponent<Image>();
            picture.AddComponent<Animator>();
            Label("Number", picture.transform, "");
        }
        gm.moveCountText = Label("MoveCount", canvas, "0");
        gm.bestRecordText = Label("BestRecord", canvas, "-");
        gm.crystalBar = Child("CrystalBar", canvas).transform;
        // The Image colour defaults to white, and Program.Show counts only white crystals as lit,
        // so the grey here marks every element unlit at the start.
        foreach (var e in elements) Child(e, gm.crystalBar).AddComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f);
        gm.missionTrans = Child("Mission", canvas).transform;
        Label("Level", gm.missionTrans, "Lv.1");
        // These overlays start inactive, so Show's "up:" line reads "game" until one of them
        // opens.
        gm.gameOverScreen = Child("GameOverScreen", canvas, false);
        gm.restartBtn = Child("RestartButton", canvas, false);
        gm.restartBtnAnim = gm.restartBtn.AddComponent<Animator>();
        gm.gameTitle = Child("GameTitle", canvas);
        gm.tutorialScreen = Child("TutorialScreen", canvas, false);
        gm.menuScreen = Child("MenuScreen", canvas, false);
        // Fills the menuAnims array that GameManager already holds, up to its length.
        for (int i = 0; i < gm.menuAnims.Length; i++) gm.menuAnims[i] = Child("MenuButton" + i, gm.menuScreen.transform).AddComponent<Animator>();
        gm.lastStepButton = Child("LastStepButton", canvas).transform;
        // Starts not interactable. Program.Command reads this flag before it lets either step-back
        // command through.
        gm.lastStepButton.gameObject.AddComponent<Button>().interactable = false;
        Label("Label", gm.lastStepButton, "5 Turns Left");
        gm.soundImage = Child("SoundButton", canvas).AddComponent<Image>();
    }
}
