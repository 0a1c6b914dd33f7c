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
        loading.AddComponent<LoadingScene>().LoadingScreen = Make("LoadingScreen", loading);
    }

    static void BuildGame() {
        Make("ForceFPS").AddComponent<ForceFPS>();

        PauseCntr pause = Make("PauseController").AddComponent<PauseCntr>();
        pause.player = Make("Player");
        pause.pauseMenu = Make("PauseMenu", null, false);

        BuildMushroomUI("MushroomUI1");
        BuildMushroomUI("MushroomUI2");

        DestroyUI1 startUI = Make("StartUI").AddComponent<DestroyUI1>();
        startUI.UI = Make("StartPanel", startUI.gameObject);
    }

    /// <summary>
    /// A player's panels; the scripts reach them by child index.
    /// </summary>
    static void BuildMushroomUI(string name) {
        GameObject ui = Make(name);
        Make("Background", ui);
        Make("Icon", ui);
        DestroyUI hint = Make("Hint", ui).AddComponent<DestroyUI>();
        hint.UI = Make("HintPanel", hint.gameObject, false);
        Make("Count", ui);
        Redundant redundant = Make("Redundant", ui).AddComponent<Redundant>();
        redundant.redundant = Make("RedundantPanel", redundant.gameObject, false);
        Make("DeathScreen", ui, false);
        Make("VictoryScreen", ui, false);
    }
}
