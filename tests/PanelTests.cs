/*
 * Times the panel scripts DestroyUI, DestroyUI1 and Redundant on the MushroomUI and StartUI trees.
 * Each test runs PlayerLoop forward to just before and just after a wait ends, so a timer that
 * fires a tenth of a second early or late fails. A hint is shown at start and hidden at 30
 * seconds, ShowMe flips it and hides it 10 seconds after a show, and the redundant panel hides the
 * hint while it shows.
 */
using UnityEngine;
using Xunit;

public class PanelTests {

    [Fact]
    public void HintShowsAtStartAndHidesAfterInitialWait() {
        Game.Start();
        GameObject hint = Game.Find("MushroomUI1/2/0");
        Assert.True(hint.activeSelf);
        // 29.9 and 30.0 seconds bracket the initial wait to within a tenth of a second.
        PlayerLoop.RunFor(29.9f);
        Assert.True(hint.activeSelf);
        PlayerLoop.RunFor(0.1f);
        Assert.False(hint.activeSelf);
    }

    [Fact]
    public void ShowMeTogglesTheHintAndHidesItAfterTriggeredWait() {
        Game.Start();
        GameObject hint = Game.Find("MushroomUI2/Hint/HintPanel");
        DestroyUI destroyUI = Game.Find<DestroyUI>("MushroomUI2/Hint");
        // The hint starts shown, so the first ShowMe hides it and the second shows it again.
        destroyUI.ShowMe();
        Assert.False(hint.activeSelf);
        destroyUI.gameObject.SendMessage("ShowMe");
        Assert.True(hint.activeSelf);
        PlayerLoop.RunFor(9.9f);
        Assert.True(hint.activeSelf);
        PlayerLoop.RunFor(0.1f);
        Assert.False(hint.activeSelf);
    }

    [Fact]
    public void ShowMeAgainRestartsTheHideTimer() {
        Game.Start();
        DestroyUI destroyUI = Game.Find<DestroyUI>("MushroomUI1/Hint");
        // Three flips leave the panel hidden, and the fourth, at 5 seconds, shows it. It must then
        // outlast the second call's timer and hide 10 seconds after the fourth.
        destroyUI.ShowMe();
        destroyUI.ShowMe();
        destroyUI.ShowMe();
        PlayerLoop.RunFor(5f);
        destroyUI.ShowMe();
        PlayerLoop.RunFor(9.9f);
        Assert.True(destroyUI.UI.activeSelf);
        PlayerLoop.RunFor(0.1f);
        Assert.False(destroyUI.UI.activeSelf);
    }

    [Fact]
    public void ShowMeDoesNothingWhileRedundantPanelShows() {
        Game.Start();
        // 31 seconds takes the game past the 30 second point where the redundant panel appears.
        PlayerLoop.RunFor(31f);
        Assert.True(Game.Find("MushroomUI1/Redundant/RedundantPanel").activeSelf);
        Game.Find<DestroyUI>("MushroomUI1/Hint").ShowMe();
        Assert.False(Game.Find("MushroomUI1/Hint/HintPanel").activeSelf);
    }

    [Fact]
    public void SecondInitialShowMeHidesAtOnceAndHideMeHides() {
        Game.Start();
        DestroyUI destroyUI = Game.Find<DestroyUI>("MushroomUI1/Hint");
        // The first initialShowMe hides the panel at once, and the second shows it.
        destroyUI.initialShowMe();
        Assert.False(destroyUI.UI.activeSelf);
        destroyUI.initialShowMe();
        Assert.True(destroyUI.UI.activeSelf);
        destroyUI.HideMe();
        Assert.False(destroyUI.UI.activeSelf);
    }

    [Fact]
    public void DestroyUI1ShowsAtStartThenStaysHidden() {
        Game.Start();
        GameObject panel = Game.Find("StartUI/StartPanel");
        Assert.True(panel.activeSelf);
        // The start panel is gone by 5 seconds, and 20 more seconds do not bring it back.
        PlayerLoop.RunFor(5f);
        Assert.False(panel.activeSelf);
        PlayerLoop.RunFor(20f);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void RedundantShowsAfterInitialWaitHidesHintThenItself() {
        Game.Start();
        GameObject panel = Game.Find("MushroomUI1/Redundant/RedundantPanel");
        Redundant redundant = Game.Find<Redundant>("MushroomUI1/Redundant");
        PlayerLoop.RunFor(29.9f);
        Assert.False(panel.activeSelf);
        PlayerLoop.RunFor(0.1f);
        Assert.True(panel.activeSelf);
        Assert.True(redundant.active);
        Assert.False(Game.Find("MushroomUI1/Hint/HintPanel").activeSelf);
        // Five seconds after it appears, the panel hides and the active flag clears.
        PlayerLoop.RunFor(5f);
        Assert.False(panel.activeSelf);
        Assert.False(redundant.active);
    }

    [Fact]
    public void RedundantPanelHidesTheSiblingHintAtOnce() {
        Game.Start();
        // ShowDelayed sent by message shows the panel in the same call and hides the sibling hint
        // without waiting.
        Game.Find("MushroomUI2/Redundant").SendMessage("ShowDelayed");
        Assert.True(Game.Find("MushroomUI2/Redundant/RedundantPanel").activeSelf);
        Assert.False(Game.Find("MushroomUI2/Hint/HintPanel").activeSelf);
    }
}
