using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one world, shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's scenes as the program does and runs into the game scene.
/// </summary>
static class Game {
    public static void Start() {
        Scenes.Start();
        PlayerLoop.RunFrame();
    }

    public static GameObject Find(string path) => Program.Find(path);

    public static T Find<T>(string path) => Program.Find(path).GetComponent<T>();

    public static GameObject[] Roots(string name) =>
        UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.name == name).ToArray();

    public static T Private<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// What the game logs while the action runs.
    /// </summary>
    public static string Log(Action action) {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try {
            action();
        }
        finally {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
