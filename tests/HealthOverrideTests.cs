/*
 * Tests HealthOverride on the two spawned players: the mushroom count they share, each player's
 * jacket colour, and the death and victory paths that show screens on both UIs and then reload the
 * Game scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HealthOverrideTests {
    /// <summary>
    /// Game.Find paths to the two players; only the (1) suffix tells the second player apart from
    /// the first.
    /// </summary>
    const string PlayerOne = "MultiplayerCharacter(Clone)";
    const string PlayerTwo = "MultiplayerCharacter(Clone)(1)";

    [Fact]
    public void BothPlayersShowPlayerTwosMushroomCount() {
        Game.Start();
        HealthOverride one = Game.Find<HealthOverride>(PlayerOne);
        Game.Find<HealthOverride>(PlayerTwo).mushroomCurrent = 7;
        // One frame copies player two's count to player one and to both TextMeshPro labels.
        PlayerLoop.RunFrame();
        Assert.Equal(7, one.mushroomCurrent);
        Assert.Equal("7", Game.Find<TextMeshPro>("MushroomUI1/3/0").text);
        Assert.Equal("7", Game.Find<TextMeshPro>("MushroomUI2/3/0").text);
    }

    [Fact]
    public void FirstFrameGivesEachJacketItsPlayersColour() {
        Game.Start();
        HealthOverride one = Game.Find<HealthOverride>(PlayerOne);
        HealthOverride two = Game.Find<HealthOverride>(PlayerTwo);
        Assert.Equal(one.player1Color.color, one.jacketObject.material.color);
        Assert.Equal(two.player2Color.color, two.jacketObject.material.color);
        Assert.Same(Game.Find<TextMeshPro>("MushroomUI1/3/0"), one.mushroomTMPro);
        Assert.Same(Game.Find<TextMeshPro>("MushroomUI2/3/0"), two.mushroomTMPro);
    }

    [Fact]
    public void DeathShowsBothDeathScreensThenReloadsTheLevel() {
        Game.Start();
        HealthOverride two = Game.Find<HealthOverride>(PlayerTwo);
        // With health at zero, the next frame starts the death path and plays the loot sound, not
        // the victory sound.
        two.Manager.healthABC = 0f;
        PlayerLoop.RunFrame();
        Assert.True(two.lootAudio.isPlaying);
        Assert.False(two.victoryAudio.isPlaying);
        // Child 5, the death screen, is still hidden at 1.9 seconds and appears at 2.0.
        PlayerLoop.RunFor(1.9f);
        Assert.False(Game.Find("MushroomUI1/5").activeSelf);
        PlayerLoop.RunFor(0.1f);
        Assert.True(Game.Find("MushroomUI1/5").activeSelf);
        Assert.True(Game.Find("MushroomUI2/5").activeSelf);
        // Three more seconds plus one frame for the pending load bring a fresh Game scene. The
        // destroyed component then compares equal to null, and the new player two has 100 health.
        PlayerLoop.RunFor(3f);
        PlayerLoop.RunFrame();
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.True(two == null);
        Assert.False(Game.Find("MushroomUI1/5").activeSelf);
        Assert.Equal(100f, Game.Find<ABC_StateManager>(PlayerTwo).healthABC);
    }

    [Fact]
    public void VictoryShowsBothVictoryScreensThenReloadsTheLevel() {
        Game.Start();
        HealthOverride one = Game.Find<HealthOverride>(PlayerOne);
        string log = Game.Log(() => one.gameObject.SendMessage("Victory"));
        Assert.Contains("Victory", log);
        Assert.True(one.victoryAudio.isPlaying);
        Assert.True(Game.Find("MushroomUI1/6").activeSelf);
        Assert.True(Game.Find("MushroomUI2/6").activeSelf);
        // Five seconds plus one frame for the load replace the scene, and the victory screen
        // starts hidden again.
        PlayerLoop.RunFor(5f);
        PlayerLoop.RunFrame();
        Assert.True(one == null);
        Assert.False(Game.Find("MushroomUI1/6").activeSelf);
    }
}
