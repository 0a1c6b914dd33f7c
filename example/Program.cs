/*
 * Drives the game from standard input, one command a line. Main has Scenes start the first scene,
 * then passes each line's space-separated words to Execute, printing any exception after "? " and
 * reading on. Execute advances game time, sets a wand trigger, or acts on an object that Find
 * locates by a slash path; Member reads or writes a component's field or property by reflection,
 * non-public ones included.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game and reads typed commands, one a line, until the end of input.
/// </summary>
public static class Program {
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static void Main() {
        // Makes float.Parse and number printing use '.', so "wait 1.5" means 1.5 seconds on any
        // machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scenes.Start();
        string line;
        while ((line = Console.ReadLine()) != null) {
            try {
                // Extra spaces add no words, and a blank line gives none, which Execute ignores.
                Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e) {
                Console.WriteLine("? " + e.Message);
            }
        }
    }

    static void Execute(string[] words) {
        if (words.Length == 0) {
            return;
        }
        switch (words[0]) {
            case "frames":
                PlayerLoop.Run(int.Parse(words[1]));
                // At 1/60 s a frame, three frames run from a time of 0.017 print "time 0.067".
                Console.WriteLine("time " + Time.time.ToString("0.###"));
                break;
            case "wait":
                // RunFor runs whole frames only, so game time may pass the target by up to one
                // frame.
                PlayerLoop.RunFor(float.Parse(words[1]));
                Console.WriteLine("time " + Time.time.ToString("0.###"));
                break;
            case "trigger":
                TiltFive.Input.SetTrigger(Enum.Parse<TiltFive.PlayerIndex>(words[1], true), TiltFive.ControllerIndex.Right, float.Parse(words[2]));
                break;
            case "send":
                Find(words[1]).SendMessage(words[2]);
                break;
            case "set":
                Member(Find(words[1]), words[2], words[3]);
                break;
            case "show":
                GameObject go = Find(words[1]);
                Transform t = go.transform;
                // With a member named, prints its current value; otherwise prints the name, own
                // active flag, position, Euler angles and any TextMeshPro text.
                Console.WriteLine(words.Length > 2 ? words[2] + " = " + Member(go, words[2])
                    : go.name + " active " + go.activeSelf + " position " + t.position + " rotation " + t.eulerAngles
                    + (go.GetComponent<TMPro.TextMeshPro>() is TMPro.TextMeshPro text ? " text " + text.text : ""));
                break;
            default:
                Console.WriteLine("? unknown command " + words[0]);
                break;
        }
    }

    /// <summary>
    /// An object by name anywhere in the scene, then its children by name or index: MushroomUI1/3/0.
    /// </summary>
    public static GameObject Find(string path) {
        string[] names = path.Split('/');
        GameObject go = null;
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) {
            go = go ?? Named(root.transform, names[0]);
        }
        // Each later segment goes down one level, matched by child name or child index: in
        // MushroomUI1/3/0, 3 is the Count child and 0 is its CountText.
        for (int i = 1; i < names.Length && go != null; i++) {
            Transform t = go.transform;
            go = null;
            for (int c = 0; c < t.childCount; c++) {
                // Children are tried in order and the first match wins, so a child named "2" at
                // index 0 is chosen before the child at index 2.
                if (t.GetChild(c).name == names[i] || c.ToString() == names[i]) {
                    go = t.GetChild(c).gameObject;
                    break;
                }
            }
        }
        if (go == null) {
            throw new ArgumentException("no object " + path);
        }
        return go;
    }

    /// <summary>
    /// Depth first, the object before its children in child order; inactive objects are searched
    /// too, unlike GameObject.Find.
    /// </summary>
    static GameObject Named(Transform t, string name) {
        GameObject found = t.name == name ? t.gameObject : null;
        for (int c = 0; c < t.childCount && found == null; c++) {
            found = Named(t.GetChild(c), name);
        }
        return found;
    }

    /// <summary>
    /// Reads, or with a value sets, Component.member as the inspector does.
    /// </summary>
    static object Member(GameObject go, string path, string value = null) {
        string[] parts = path.Split('.');
        Component c = go.GetComponent(parts[0]) ?? throw new ArgumentException("no component " + parts[0]);
        FieldInfo field = c.GetType().GetField(parts[1], Members);
        PropertyInfo property = c.GetType().GetProperty(parts[1], Members);
        // If a field and a property share the name, the field's type is used.
        Type type = field?.FieldType ?? property?.PropertyType ?? throw new ArgumentException("no member " + parts[1]);
        if (value != null) {
            // A Vector3 is typed "x,y,z" with no spaces, since a space would split the command;
            // enums parse by name ignoring case; other types go through Convert.ChangeType.
            object parsed = type == typeof(Vector3) ? Vector(value) : type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type);
            field?.SetValue(c, parsed);
            property?.SetValue(c, parsed);
        }
        // The member is read back, so show prints the stored value rather than the typed text.
        return field != null ? field.GetValue(c) : property.GetValue(c);
    }

    static Vector3 Vector(string value) {
        string[] xyz = value.Split(',');
        return new Vector3(float.Parse(xyz[0]), float.Parse(xyz[1]), float.Parse(xyz[2]));
    }
}
