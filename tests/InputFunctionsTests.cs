/*
 * Tests InputFunctions for each player, setting the Tilt Five right-hand triggers directly through
 * TiltFive.Input.SetTrigger. The tests cover the trigger threshold, sphere mode against the hint
 * panel, loot zones, coloured eggs, numbered screenshots and the debug log line. Dispose runs
 * after each test and releases both triggers, so no value set in one test carries into the shared
 * world of the next.
 */
using System;
using System.IO;
using TiltFive;
using UnityEngine;
using Xunit;

public class InputFunctionsTests : IDisposable {
    const string PlayerOne = "MultiplayerCharacter(Clone)";
    const string PlayerTwo = "MultiplayerCharacter(Clone)(1)";

    public void Dispose() {
        TiltFive.Input.SetTrigger(PlayerIndex.One, ControllerIndex.Right, 0f);
        TiltFive.Input.SetTrigger(PlayerIndex.Two, ControllerIndex.Right, 0f);
    }

    [Fact]
    public void EachPlayerReadsItsOwnTriggerHeldAboveEightTenths() {
        Game.Start();
        // 0.75 and 0.85 fall on either side of the 0.8 threshold, so only player two counts as
        // triggered.
        TiltFive.Input.SetTrigger(PlayerIndex.One, ControllerIndex.Right, 0.75f);
        TiltFive.Input.SetTrigger(PlayerIndex.Two, ControllerIndex.Right, 0.85f);
        PlayerLoop.RunFrame();
        Assert.False(Game.Private<bool>(Game.Find<InputFunctions>(PlayerOne), "triggerDown"));
        Assert.True(Game.Private<bool>(Game.Find<InputFunctions>(PlayerTwo), "triggerDown"));
    }

    [Fact]
    public void HeldTriggerTogglesSphereModeAndSwapsPanels() {
        Game.Start();
        InputFunctions two = Game.Find<InputFunctions>(PlayerTwo);
        TiltFive.Input.SetTrigger(PlayerIndex.Two, ControllerIndex.Right, 1f);
        // The trigger is held for one frame before the toggle, so this toggle takes the sphere
        // mode path.
        PlayerLoop.RunFrame();
        two.gameObject.SendMessage("ToggleSphereMode");
        Assert.True(two.spheremode);
        Assert.True(Game.Find("ToggledCanvas").activeSelf);
        Assert.False(Game.Find("MushroomUI2/2").activeSelf);
        Assert.True(Game.Find("MushroomUI1/2").activeSelf);

        // A second toggle turns sphere mode off and shows player two's panel 2 again.
        two.ToggleSphereMode();
        Assert.False(two.spheremode);
        Assert.False(Game.Find("ToggledCanvas").activeSelf);
        Assert.True(Game.Find("MushroomUI2/2").activeSelf);
    }

    [Fact]
    public void ReleasedTriggerTogglesTheHintPanel() {
        Game.Start();
        InputFunctions one = Game.Find<InputFunctions>(PlayerOne);
        GameObject hint = Game.Find("MushroomUI1/2/0");
        // With no trigger held, each call flips the hint panel instead, and sphere mode stays off.
        one.ToggleSphereMode();
        Assert.False(hint.activeSelf);
        one.ToggleSphereMode();
        Assert.True(hint.activeSelf);
        Assert.False(one.spheremode);
    }

    [Fact]
    public void LootZoneLatchesTheOverlappedPlayerForTwoSeconds() {
        Game.Start();
        InputFunctions one = Game.Find<InputFunctions>(PlayerOne);
        PlayerLoop.RunFrame();
        one.LootOrSphere();
        // The loot zone is an invisible trigger sphere at (-2, 0, 0), scaled by 3 and not pulled
        // down by gravity.
        GameObject zone = Assert.Single(Game.Roots("Sphere"));
        Assert.Equal("Loot", zone.tag);
        Assert.Equal(new Vector3(-2f, 0f, 0f), zone.transform.position);
        Assert.Equal(new Vector3(3f, 3f, 3f), zone.transform.localScale);
        Assert.False(zone.GetComponent<MeshRenderer>().enabled);
        Assert.True(zone.GetComponent<Collider>().isTrigger);
        Assert.False(zone.GetComponent<Rigidbody>().useGravity);
        // Two frames let the overlap register; only player one, who stands in the zone, is
        // latched.
        PlayerLoop.Run(2);
        Assert.True(Game.Private<bool>(one, "triggered"));
        Assert.False(Game.Private<bool>(Game.Find<InputFunctions>(PlayerTwo), "triggered"));
        // The zone lasts two seconds: it is still there at 1.9 and gone at 2.0. The latch stays
        // set after the zone goes.
        PlayerLoop.RunFor(1.9f);
        Assert.Single(Game.Roots("Sphere"));
        PlayerLoop.RunFor(0.1f);
        Assert.Empty(Game.Roots("Sphere"));
        Assert.True(Game.Private<bool>(one, "triggered"));
    }

    [Fact]
    public void SphereModeAlsoLaysAColouredEggForFifteenSeconds() {
        Game.Start();
        InputFunctions two = Game.Find<InputFunctions>(PlayerTwo);
        two.spheremode = true;
        two.LootOrSphere();
        // Each call in sphere mode adds a zone and an egg, so the test takes roots 1 and 3 as the
        // two eggs.
        two.LootOrSphere();
        GameObject[] spheres = Game.Roots("Sphere");
        Assert.Equal(4, spheres.Length);
        GameObject egg = spheres[1], otherEgg = spheres[3];
        Assert.Equal(new Vector3(2f, 2.5f, 2f), egg.transform.localScale);
        Assert.Equal("Loot", egg.tag);
        Assert.False(egg.GetComponent<Collider>().isTrigger);
        Assert.True(egg.GetComponent<MeshRenderer>().enabled);
        // The two eggs must differ in colour while the shared eggMat stays white.
        Assert.NotEqual(egg.GetComponent<Renderer>().material.color, otherEgg.GetComponent<Renderer>().material.color);
        Assert.Equal(new Color(1f, 1f, 1f), two.eggMat.color);
        // The zones are gone after two seconds, which leaves the two eggs; those go at 15 seconds.
        PlayerLoop.RunFor(14.9f);
        Assert.Equal(2, Game.Roots("Sphere").Length);
        PlayerLoop.RunFor(0.1f);
        Assert.Empty(Game.Roots("Sphere"));
    }

    [Fact]
    public void ScreenshotsAreNumberedAtTwiceTheScreenSize() {
        Game.Start();
        // A temporary folder serves as the current directory, so the screenshots land there and
        // are deleted afterwards.
        string folder = Directory.CreateTempSubdirectory().FullName, previous = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try {
            InputFunctions one = Game.Find<InputFunctions>(PlayerOne);
            string log = Game.Log(() => { one.TakeScreenshot(); one.gameObject.SendMessage("TakeScreenshot"); });
            Assert.Equal("PrintedScreenshot1\nPrintedScreenshot2\n", log.Replace("\r", ""));
            byte[] png = File.ReadAllBytes(Path.Combine(folder, "Screenshot2.png"));
            // In the stub's PNG, width and height sit big-endian at bytes 16 to 23, and must be
            // 2560 by 1440 here.
            Assert.Equal(2 * Screen.width, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
            Assert.Equal(2 * Screen.height, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
            Assert.True(File.Exists(Path.Combine(folder, "Screenshot1.png")));
        }
        finally {
            // The current directory is put back before the folder is deleted.
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void DebugTextLogs() {
        Game.Start();
        Assert.Equal("Debug Happened\n", Game.Log(() => Game.Find(PlayerOne).SendMessage("DebugText")).Replace("\r", ""));
    }
}
