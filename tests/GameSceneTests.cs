/*
 * Checks that the Loading scene hands over to the Game scene, that the frame rate is forced, and
 * that PauseCntr swaps the player and the pause menu each time pauseToggle is sent.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameSceneTests {

    [Fact]
    public void LoadingSceneLoadsTheGameInTheBackground() {
        Scenes.Start();
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        // The load asked for in Loading is carried out at the start of this frame, so one frame is
        // enough.
        PlayerLoop.RunFrame();
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void ForceFPSRunsFiftyFiveFramesASecond() {
        Game.Start();
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(55, Application.targetFrameRate);
        float start = Time.time;
        // At the target of 55 frames a second, 55 frames must add up to one second of game time,
        // to three decimals.
        PlayerLoop.Run(55);
        Assert.Equal(1f, Time.time - start, 3);
    }

    [Fact]
    public void PauseToggleSwapsPlayerAndMenuAndCountsEveryCall() {
        Game.Start();
        PauseCntr pause = Game.Find<PauseCntr>("PauseController");
        string log = Game.Log(() => pause.gameObject.SendMessage("pauseToggle"));
        // A single toggle logs both lines, entered and then exited.
        Assert.Equal("entered\nexited\n", log.Replace("\r", ""));
        Assert.True(pause.isPaused);
        Assert.False(Game.Find("Player").activeSelf);
        Assert.True(Game.Find("PauseMenu").activeSelf);

        pause.gameObject.SendMessage("pauseToggle");
        Assert.False(pause.isPaused);
        Assert.True(Game.Find("Player").activeSelf);
        Assert.False(Game.Find("PauseMenu").activeSelf);
        Assert.Equal(2, pause.edgeCount);
    }
}
