/*
 * Drives the game's own classes in the one shared scene through the static Play helpers: Click
 * invokes a named button's onClick, Until steps SceneFixture frames until a condition holds,
 * Printed captures console output, and ToMenu and StartRun bring TTGameFlow to a known state.
 * Every test class here joins the xUnit collection "Scene", so xUnit runs them one at a time
 * rather than in parallel. That matters because they share the flow, the data asset and the saved
 * prefs. Tests assert on state reached after frames, on values read back, or on sound, achievement
 * and stat lines found in printed text.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using ObroVik;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Rule tests of the game's own classes on the one in-process scene. Each test sets up what it
/// needs and leaves the game in the main menu.
/// </summary>
static class Play
{
    /// <summary>
    /// Both are static, so edits made through Data last into later tests unless a test puts them
    /// back, as the finally blocks below do.
    /// </summary>
    public static TTGameFlow Flow => TTBehaviour.gameFlow;
    public static ScriptableGeneralData Data => TTBehaviour.dataHolder.generalData;

    /// <summary>
    /// Invoking onClick directly runs its listeners with no check of the button's interactable
    /// flag, because the stub UnityEvent makes none.
    /// </summary>
    public static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();

    /// <summary>Runs frames until the condition holds (at most max); returns whether it did.</summary>
    public static bool Until(Func<bool> done, int max = 2000)
    {
        // The condition is checked before each frame, so one that is already true runs no frames;
        // the closing call reports whether the last frame met it. With the default of 2000, a
        // condition that never holds costs 2000 frames and gives false, which callers wrap in
        // Assert.True.
        for (int i = 0; i < max && !done(); i++) SceneFixture.Frames(1);
        return done();
    }

    /// <summary>Ends any run and leaves the game over screen, back to the main menu.</summary>
    public static void ToMenu()
    {
        // Releases the mouse first, so a hold left down by an earlier test does not carry into the
        // menu.
        Input.SetMouseButton(0, false);
        // ExitRun is called only outside the menu state.
        if (Flow.State != TTGameFlow.GameState.Menu) Flow.ExitRun();
        Until(() =>
        {
            // Until serves as a loop here: each frame on the game over screen clicks through it.
            // Its result is ignored because the assertion below reports a menu that was not
            // reached.
            if (Flow.menuState == TTGameFlow.MenuState.GameOver) Click("TapToContinueImage");
            return Flow.menuState == TTGameFlow.MenuState.Main && GameObject.Find("PlayButton") != null;
        });
        Assert.Equal(TTGameFlow.MenuState.Main, Flow.menuState);
    }

    /// <summary>A run from the menu's play button, with the tutorial done or not.</summary>
    public static void StartRun(bool tutorial)
    {
        ToMenu();
        // Set before the play click, because the click starts a tutorial round when the state is
        // First, as the tutorial test checks.
        Flow.Tutorial_State = tutorial ? TTGameFlow.TutorialState.First : TTGameFlow.TutorialState.After;
        Click("PlayButton");
        // The click must enter play at once, with no frames stepped.
        Assert.Equal(TTGameFlow.GameState.Play, Flow.State);
    }

    /// <summary>Captures what the game prints while the action runs.</summary>
    public static string Printed(Action action)
    {
        TextWriter was = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        // Console.Out is swapped back in finally, so an exception from the action still leaves the
        // console writer in place for later tests.
        try { action(); }
        finally { Console.SetOut(was); }
        return writer.ToString();
    }
}

[Collection("Scene")]
public class OwnPieceRules
{
    [Fact]
    public void SettingsAreReadBackFromThePrefsFile()
    {
        // Kept so the test can return to the folder whose prefs it just wrote.
        string dir = Application.persistentDataPath;
        TTUserSettings.MusicOn = false;
        TTUserSettings.VibratesOn = false;
        // The stand-in reads its file again when the folder changes: away and back is a restart.
        Application.persistentDataPath = ExampleRun.NewSaveDir();
        // A new empty folder has no saved prefs, so MusicOn reads as on there.
        Assert.True(TTUserSettings.MusicOn);
        Application.persistentDataPath = dir;
        Assert.False(TTUserSettings.MusicOn);
        Assert.False(TTUserSettings.VibratesOn);
        // SfxOn is not written by this test and is expected to read as on.
        Assert.True(TTUserSettings.SfxOn);
        // Puts both settings back on for the tests that follow.
        TTUserSettings.MusicOn = TTUserSettings.VibratesOn = true;
    }

    [Fact]
    public void MusicTurnedOffKeepsItsRotationPlayingSilently()
    {
        Play.ToMenu();
        Play.Click("SettingsButton");
        // MusicOnButton is the button shown while music is on, and clicking it turns music off;
        // MusicOffButton in finally turns it back on.
        Play.Click("MusicOnButton");
        try
        {
            // The next clip of the rotation starts within 24 s.
            string heard = Play.Printed(() => SceneFixture.Frames(60 * 25));
            // At least one rotation clip must print with volume 0. The next pattern rules out any
            // clip line that ends straight after its name, that is, one played at full volume.
            Assert.Matches(@"Sound: (intro|loop\d|brake\d) \(volume 0\)", heard);
            Assert.DoesNotMatch(@"Sound: (intro|loop\d|brake\d)\n", heard);
        }
        finally
        {
            Play.Click("MusicOffButton");
            Play.Click("CloseSettingsButton");
            Play.ToMenu();
        }
    }

    [Fact]
    public void BoughtNoAdsHidesItsButtonWhenBillingStarts()
    {
        Play.ToMenu();
        Assert.NotNull(GameObject.Find("NoAdsButton"));
        // Marks the item as bought, then raises billing init with no error. The button must be
        // gone right away, with no frames stepped in between.
        PsdkBilling.SetPurchasedForTest("noads");
        PsdkEventSystem.Instance.onBillingInit(BillerErrors.None);
        Assert.Null(GameObject.Find("NoAdsButton"));
    }

    [Fact]
    public void StoreIdAndItemIdMapBothWays()
    {
        ScriptablePsdkData psdk = TTBehaviour.dataHolder.psdkData;
        // The item id maps to a store id and back again; an unknown id gives null in either
        // direction.
        string storeId = psdk.GetInappStoreId("noads");
        Assert.Equal("com.obrovik.bounce.noads", storeId);
        Assert.Equal("noads", psdk.GetItemIdOfIapId(storeId));
        Assert.Null(psdk.GetItemIdOfIapId("no.such.product"));
        Assert.Null(psdk.GetInappStoreId("nosuchitem"));
    }

    [Fact]
    public void VectorTextThatDebugParamWritesParsesBack()
    {
        // 1.5, -3.25 and 1000.125 are exact as binary floats, so the text DebugParam writes must
        // parse back to equal values with no tolerance.
        var v2 = new Vector2(1.5f, -3.25f);
        var v3 = new Vector3(-0.5f, 2, 1000.125f);
        Assert.Equal(v2, new DebugParam("a", typeof(Vector2), v2).ToString().PlayerPrefToVector2());
        Assert.Equal(v3, new DebugParam("b", typeof(Vector3), v3).ToString().PlayerPrefToVector3());
    }
}

[Collection("Scene")]
public class StatisticsRules
{
    static TTStatisticsManager Stats => Scene.stats;

    [Fact]
    public void CountsRunRowTotalAndMaximaAcrossTwoRuns()
    {
        // No other test uses this name, which matters because totals and maxima persist across
        // runs and managers, as the next test shows.
        const string id = "RuleCount";
        Play.ToMenu();
        Play.Flow.EnterRun();
        Stats.CountStat(id, 3);
        Stats.ReportResetEventInRow(id, 0);
        Stats.CountStat(id);
        // Traced: counting 3 gives run 3 and row 3. The row reset ends that row, leaving max in
        // row at 3. Counting 1 then gives run 4, row 1, total 4 and max in run 4.
        Assert.Equal((4, 1, 4, 4, 3), Values(Stats, id));
        Play.ToMenu();

        Play.Flow.EnterRun();
        Assert.Equal(0, Stats.GetStatValueInRun(id));
        Stats.CountStat(id, 3);
        // A new run resets only the in-run value. Counting 3 gives run 3, the row continues from 1
        // to 4, the total becomes 7, max in run stays 4 from the first run, and max in row rises
        // to 4.
        Assert.Equal((3, 4, 7, 4, 4), Values(Stats, id));
        Play.ToMenu();
    }

    [Fact]
    public void TotalsAndMaximaAreKeptForANewManager()
    {
        const string id = "RuleKept";
        Play.ToMenu();
        Play.Flow.EnterRun();
        Stats.CountStat(id, 5);
        Play.ToMenu();
        // A manager made after the run starts with in-run and in-row at 0, yet finds the stored
        // total and maxima of 5.
        var fresh = new GameObject("FreshStats").AddComponent<TTStatisticsManager>();
        Assert.Equal((0, 0, 5, 5, 5), Values(fresh, id));
        UnityEngine.Object.Destroy(fresh.gameObject);
        // One frame lets the Destroy take effect before the next test uses the scene.
        SceneFixture.Frames(1);
    }

    [Fact]
    public void AchievementsAreReportedOnceAndHeldBackTillTheRunIsOver()
    {
        // Clears the reported flags so both achievements can be reported again in this run.
        foreach (string a in new[] { "score_100", "bounces_1000" })
            PlayerPrefs.DeleteKey("AchivReported_" + a);
        Play.ToMenu();
        Stats.DebugResetGame();
        Play.Flow.EnterRun();
        TTStatisticsManager fresh = null;
        string inRun = Play.Printed(() =>
        {
            Stats.CountStat("Score", 100);
            Stats.CountStat("Score", 5);
            Stats.CountStat("Bounces", 1000);
            fresh = new GameObject("FreshStats").AddComponent<TTStatisticsManager>();
            // A second manager reaching 100 in the same run must not report score_100 again.
            fresh.CountStat("Score", 100);
        });
        UnityEngine.Object.Destroy(fresh.gameObject);
        SceneFixture.Frames(1);
        // Leaving the run is what prints the held-back bounces achievement.
        string after = Play.Printed(Play.ToMenu);

        // The trailing space in each pattern keeps a longer id from matching. score_100 is
        // reported during the run and bounces_1000 only after it.
        Assert.Single(Regex.Matches(inRun, "achievement achievement_score_100 "));
        Assert.DoesNotContain("achievement_bounces_1000", inRun);
        Assert.Single(Regex.Matches(after, "achievement achievement_bounces_1000 "));
        Assert.DoesNotContain("achievement_score_100", after);
    }

    /// <summary>
    /// Order: in run, in row, total, max in run, max in row.
    /// </summary>
    static (int, int, int, int, int) Values(TTStatisticsManager s, string id) =>
        (s.GetStatValueInRun(id), s.GetStatValueInRow(id), s.GetStatValueTotal(id), s.GetStatMaxInRun(id), s.GetStatMaxInRow(id));
}

[Collection("Scene")]
public class DebugPanelRules
{
    [Fact]
    public void PanelsEditStepSaveAndLoadTheLiveData()
    {
        Play.ToMenu();
        TTDebugManager debug = GameObject.Find("GameManager").GetComponent<TTHudManager>().debugManager;
        // Builds the panels found below by path; each path is a data field's name followed by its
        // panel kind, such as gameSpeedFreeParamPanel.
        debug.InitDebugPanel();
        ScriptableGeneralData data = Play.Data;
        string before = JsonUtility.ToJson(data);
        // Saves the untouched setup under RuleSetup, so the Load at the end can bring the data
        // back to the JSON held in before.
        debug.Save("RuleSetup");

        InputField speed = debug.transform.Find("gameSpeedFreeParamPanel/InputField").GetComponent<InputField>();
        speed.text = "1.5";
        // Setting text alone changes nothing, because the stub InputField keeps text as a plain
        // field; the edit is applied only when onEndEdit is raised.
        speed.onEndEdit.Invoke(speed.text);
        Assert.Equal(1.5f, data.gameSpeed);
        Toggle trajectory = debug.transform.Find("showTragectoryTogglePanel/Toggle").GetComponent<Toggle>();
        // Flipped so the value really changes, because the stub Toggle raises onValueChanged only
        // on a change.
        trajectory.isOn = !data.showTragectory;
        Assert.Equal(trajectory.isOn, data.showTragectory);
        Transform range = debug.transform.Find("xVelocityRangeFloatRangePanel");
        range.Find("InputFieldMin").GetComponent<InputField>().text = "2";
        InputField max = range.Find("InputFieldMax").GetComponent<InputField>();
        // Only the max field raises onEndEdit, yet both bounds are asserted, so the range panel
        // reads the min field's text at that point too.
        max.text = "3.5";
        max.onEndEdit.Invoke(max.text);
        Assert.Equal((2f, 3.5f), (data.xVelocityRange.min, data.xVelocityRange.max));

        debug.IncreaseParam("gameSpeed");
        // Each step is 0.1: 1.5 goes up to 1.6, then down twice to 1.4. The values are compared to
        // 4 decimal places because the float sums are not exact.
        Assert.Equal(1.6f, data.gameSpeed, 4);
        debug.DecreaseParam("gameSpeed");
        debug.DecreaseParam("gameSpeed");
        Assert.Equal(1.4f, data.gameSpeed, 4);
        // The field's text follows the stepped value.
        Assert.Equal(data.gameSpeed.ToString(), speed.text);

        string edited = JsonUtility.ToJson(data);
        debug.SetParam("noSuchParam", "7");
        debug.IncreaseParam("noSuchParam");
        // SetParam and IncreaseParam both ignore an unknown parameter name, so the data's JSON is
        // unchanged.
        Assert.Equal(edited, JsonUtility.ToJson(data));

        debug.Load("RuleSetup");
        // Load restores the saved data and refreshes the field's text as well.
        Assert.Equal(before, JsonUtility.ToJson(data));
        Assert.Equal(data.gameSpeed.ToString(), speed.text);
    }
}

[Collection("Scene")]
public class GameplayRules
{
    static GameObject Ball => GameObject.Find("Ball");
    static Rigidbody2D BallRb => Ball.GetComponent<Rigidbody2D>();
    static BallController2.BallVerticalState BallState => BallController2.verticalState;

    /// <summary>Runs to the next launch and gives the ball's vertical speed as it leaves.</summary>
    static float NextLaunch()
    {
        // Waits for the ball to sit on the platform and then to start rising; the vertical speed
        // read on the first rising frame is the launch speed.
        Assert.True(Play.Until(() => BallState == BallController2.BallVerticalState.OnPlatform));
        Assert.True(Play.Until(() => BallState == BallController2.BallVerticalState.MoveUp));
        return BallRb.velocity.y;
    }

    /// <summary>
    /// Above the platform on the way down, moves the ball over the platform's centre plus dx;
    /// gives the launch after that landing.
    /// </summary>
    static float LaunchAfterLandingAt(float dx)
    {
        Transform platform = GameObject.Find("Platform").transform;
        // Waits until the ball is falling and less than 4 units above the platform. It then shifts
        // the ball sideways only, keeping its height, so it lands dx from the centre.
        Assert.True(Play.Until(() => BallState == BallController2.BallVerticalState.MoveDown && Ball.transform.position.y < platform.position.y + 4));
        Ball.transform.position = new Vector3(platform.position.x + dx, Ball.transform.position.y, 0);
        return NextLaunch();
    }

    [Fact]
    public void PerfectLandingRaisesSideHitLowersAMissLosesAndTheReviveCountExpires()
    {
        Play.StartRun(tutorial: false);
        // Kept so finally can restore it after the test shortens it.
        int seconds = Play.Data.reviveCounterSeconds;
        try
        {
            // The ball drops onto the centre: a perfect landing.
            float first = NextLaunch();
            // A perfect launch must lie between vyPerfectBounce.min less 1 and vyNormalBounce.min
            // plus yVelocityAdd.max plus 1, and also above a normal launch's minimum.
            Assert.InRange(first, Play.Data.vyPerfectBounce.min - 1, Play.Data.vyNormalBounce.min + Play.Data.yVelocityAdd.max + 1);
            Assert.True(first > Play.Data.vyNormalBounce.min);

            // The ball lands on the right side.
            float second = LaunchAfterLandingAt(1.6f);
            // Landing 1.6 off centre hits the right side, and that launch must be at least 4
            // slower than the perfect one.
            Assert.InRange(second, Play.Data.vyNormalBounce.min - 1, first - 4);

            // The side hit broke a piece off; a streak of perfect landings heals it.
            PlatformSides sides = UnityEngine.Object.FindObjectOfType<PlatformSides>();
            float broken = sides.rightSideWidth;
            Assert.True(broken < sides.startSideWidth);
            // Exactly perfectBouncesBeforeHeal centred landings in a row, after which the right
            // side must have grown back.
            for (int i = 0; i < Play.Data.perfectBouncesBeforeHeal; i++)
            {
                LaunchAfterLandingAt(0);
            }
            Assert.True(sides.rightSideWidth > broken);

            // Nothing moves the platform under the next landing: the run is lost.
            Assert.True(Play.Until(() => Play.Flow.State == TTGameFlow.GameState.LoseDialog));
            Assert.Equal(TTGameFlow.MenuState.ReviveCount, Play.Flow.menuState);

            Play.Data.reviveCounterSeconds = 1;
            ReviveCountdownProgressBar counter = GameObject.Find("ReviveCounter").GetComponent<ReviveCountdownProgressBar>();
            counter.StopCount();
            // With the countdown set to 1 s but stopped, 120 frames pass without it expiring. Once
            // started again, it must reach game over within 120 frames, back in the menu state.
            SceneFixture.Frames(120);
            Assert.Equal(TTGameFlow.MenuState.ReviveCount, Play.Flow.menuState);
            counter.StartCount();
            Assert.True(Play.Until(() => Play.Flow.menuState == TTGameFlow.MenuState.GameOver, 120));
            Assert.Equal(TTGameFlow.GameState.Menu, Play.Flow.State);
        }
        finally
        {
            Play.Data.reviveCounterSeconds = seconds;
            Play.ToMenu();
        }
    }

    [Fact]
    public void InGodModeASideLandingLaunchesAsAPerfectOne()
    {
        Play.StartRun(tutorial: false);
        Play.Data.godMode = true;
        try
        {
            float first = NextLaunch();
            // The side landing must launch at least as fast as the first, centred one.
            Assert.True(LaunchAfterLandingAt(1.6f) >= first);
        }
        finally
        {
            Play.Data.godMode = false;
            Play.ToMenu();
        }
    }

    [Fact]
    public void TutorialEndsAfterItsRoundAndIsNotActiveOnTheNextRun()
    {
        // Clears any saved completion, so the completion this run saves is what the last checks
        // see.
        PlayerPrefs.DeleteKey("TutorialCompleted");
        FloatRange vx = Play.Data.xVelocityRange;
        // The slowest launch, so the tutorial's slow platform surely reaches the landing.
        Play.Data.xVelocityRange = new FloatRange(vx.min, vx.min);
        try
        {
            Play.StartRun(tutorial: true);
            Assert.Equal(TTGameFlow.IngameState.Tutorial, Play.Flow.RunState);
            // The hint shows while the tutorial waits for the finger, and hides while it is down.
            GameObject hint = UnityEngine.Object.FindObjectOfType<Tutorial>().hint;
            Assert.True(hint.activeSelf);
            NextLaunch();
            // Puts the pointer at the screen's centre before pressing.
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Input.SetMouseButton(0, true);
            SceneFixture.Frames(1);
            Assert.False(hint.activeSelf);
            Input.SetMouseButton(0, false);
            SceneFixture.Frames(1);
            Assert.True(hint.activeSelf);
            // Held from then on: the platform follows the ball until the trajectory is green.
            Input.SetMouseButton(0, true);
            // The button stays down until the ball lands; after release the hint stays hidden
            // while the tutorial is still active.
            Assert.True(Play.Until(() => BallState == BallController2.BallVerticalState.OnPlatform));
            Input.SetMouseButton(0, false);
            SceneFixture.Frames(1);
            Assert.False(hint.activeSelf);
            Assert.True(Tutorial.IsActive);
            Assert.True(Play.Until(() => BallState == BallController2.BallVerticalState.MoveUp));
            // The tutorial ends as the ball launches, and the run turns normal.
            Assert.False(Tutorial.IsActive);
            Assert.False(hint.activeSelf);
            Assert.Equal(TTGameFlow.IngameState.Normal, Play.Flow.RunState);

            Play.ToMenu();
            // Clicked directly rather than through StartRun, which would force Tutorial_State. The
            // normal run then shows that the game itself kept the tutorial as done.
            Play.Click("PlayButton");
            Assert.False(Tutorial.IsActive);
            Assert.Equal(TTGameFlow.IngameState.Normal, Play.Flow.RunState);
        }
        finally
        {
            Play.Data.xVelocityRange = vx;
            Play.ToMenu();
        }
    }
}
