// Stand-in for Unity's scene management (the engine is not available here): the host registers the
// build list; a load asked for in one frame destroys the scene's objects and builds the other at the
// start of the next.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {

    public struct Scene {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }

        public GameObject[] GetRootGameObjects() => GameObject.all.FindAll(g => g.transform.parent == null).ToArray();
    }

    public static class SceneManager {
        static readonly SortedDictionary<int, (string name, Action build)> buildList = new SortedDictionary<int, (string, Action)>();
        static Scene activeScene;
        static int pending = -1;

        /// <summary>
        /// The host's part: puts a scene in the build list with the code that builds it.
        /// </summary>
        public static void RegisterScene(int buildIndex, string name, Action build) {
            buildList[buildIndex] = (name, build);
        }

        public static Scene GetActiveScene() => activeScene;

        public static void LoadScene(int sceneBuildIndex) {
            pending = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName) {
            foreach (KeyValuePair<int, (string name, Action build)> scene in buildList) {
                if (scene.Value.name == sceneName) {
                    pending = scene.Key;
                }
            }
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) {
            LoadScene(sceneBuildIndex);
            return new AsyncOperation();
        }

        internal static void LoadPending() {
            if (pending < 0) {
                return;
            }
            foreach (GameObject go in GameObject.all.ToArray()) {
                go.DestroyNow();
            }
            activeScene = new Scene { name = buildList[pending].name, buildIndex = pending };
            Action build = buildList[pending].build;
            pending = -1;
            build();
        }
    }
}
