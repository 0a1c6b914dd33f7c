/*
 * Builds the host's two scenes and starts the first. Start registers scene 0, Loading, and scene
 * 1, Game, each with a builder method, then loads scene 0 and runs one frame. That frame begins
 * with SceneManager.LoadPending and calls Start on the running behaviours. Each builder creates
 * objects through Make, adds components and then fills their fields by hand.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: the build list, and the objects each scene holds as the editor would have set
/// them up.
/// </summary>
public static class Scenes {

    /// <summary>
    /// Registers the build list and starts in scene 0.
    /// </summary>
    public static void Start() {
        SceneManager.RegisterScene(0, "Loading", BuildLoading);
        SceneManager.RegisterScene(1, "Game", BuildGame);
        SceneManager.LoadScene(0);
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// The parent is set before SetActive, so activeInHierarchy sees it. Components are added after
    /// Make, and AddComponent awakens behaviours only on objects that are active in the hierarchy,
    /// so behaviours on inactive objects wait until the object is activated.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, bool active = true) {
        GameObject go = new GameObject(name);
        if (parent != null) {
            go.transform.SetParent(parent.transform);
        }
        go.SetActive(active);
        return go;
    }

    static void BuildLoading() {
        GameObject loading = Make("Loading");
        // AddComponent runs Awake at once on this active object, before LoadingScreen is assigned;
        // the field is set by the time the player loop calls Start.
        loading.AddComponent<LoadingScene>().LoadingScreen = Make("LoadingScreen", loading);
    }

    static void BuildGame() {
        Make("ForceFPS").AddComponent<ForceFPS>();

        GameObject mainCamera = Make("MainCamera");
        mainCamera.transform.position = new Vector3(0f, 5f, -10f);
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<ABC_CameraShake>();
        Make("Board").AddComponent<ABC_FreezeRotation>();

        PauseCntr pause = Make("PauseController").AddComponent<PauseCntr>();
        pause.player = Make("Player");
        pause.pauseMenu = Make("PauseMenu", null, false);

        BuildMushroomUI("MushroomUI1");
        BuildMushroomUI("MushroomUI2");

        Material player1Color = new Material(Shader.Find("Standard")) { color = new Color(0.2f, 0.4f, 1f) };
        Material player2Color = new Material(Shader.Find("Standard")) { color = new Color(1f, 0.3f, 0.2f) };
        Material eggMat = new Material(Shader.Find("Standard"));
        // One hidden canvas, shared by both players' InputFunctions.
        GameObject toggledCanvas = Make("ToggledCanvas", null, false);
        BuildPlayer("MultiplayerCharacter(Clone)", TiltFive.PlayerIndex.One, -2f, player1Color, player2Color, eggMat, toggledCanvas);
        BuildPlayer("MultiplayerCharacter(Clone)(1)", TiltFive.PlayerIndex.Two, 2f, player1Color, player2Color, eggMat, toggledCanvas);

        DestroyUI1 startUI = Make("StartUI").AddComponent<DestroyUI1>();
        startUI.UI = Make("StartPanel", startUI.gameObject);
    }

    /// <summary>
    /// A player's panels; the scripts reach them by child index.
    /// </summary>
    static void BuildMushroomUI(string name) {
        // Creation order fixes the child indices: Background 0, Icon 1, Hint 2, Count 3, Redundant
        // 4, DeathScreen 5, VictoryScreen 6. Reordering these lines changes what index paths
        // reach.
        GameObject ui = Make(name);
        Make("Background", ui);
        Make("Icon", ui);
        DestroyUI hint = Make("Hint", ui).AddComponent<DestroyUI>();
        hint.UI = Make("HintPanel", hint.gameObject, false);
        // Reached as MushroomUI1/3/0, so show prints this object's text.
        Make("CountText", Make("Count", ui)).AddComponent<TextMeshPro>();
        Redundant redundant = Make("Redundant", ui).AddComponent<Redundant>();
        redundant.redundant = Make("RedundantPanel", redundant.gameObject, false);
        Make("DeathScreen", ui, false);
        Make("VictoryScreen", ui, false);
    }

    static void BuildPlayer(string name, TiltFive.PlayerIndex number, float x, Material player1Color, Material player2Color, Material eggMat, GameObject toggledCanvas) {
        GameObject player = Make(name);
        // The players stand 4 apart. With the default radius of 0.5 at scale 1, their spheres
        // reach only 1, so they never overlap each other.
        player.transform.position = new Vector3(x, 0f, 0f);
        player.AddComponent<SphereCollider>();
        ABC_StateManager state = player.AddComponent<ABC_StateManager>();
        state.healthABC = 100f;
        player.AddComponent<ABC_MovementController>().playerNumber = number;
        HealthOverride health = player.AddComponent<HealthOverride>();
        health.Manager = state;
        // Both AudioSources sit on one object, and GetComponent would find only the first, so each
        // one is assigned to its own field.
        health.lootAudio = player.AddComponent<AudioSource>();
        health.victoryAudio = player.AddComponent<AudioSource>();
        health.player1Color = player1Color;
        health.player2Color = player2Color;
        health.jacketObject = Make("Jacket", player).AddComponent<SkinnedMeshRenderer>();
        InputFunctions input = player.AddComponent<InputFunctions>();
        input.eggMat = eggMat;
        input.toggledUI = toggledCanvas;
    }
}
