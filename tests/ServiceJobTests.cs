/*
 * Each test feeds typed commands to ExampleRun.Play, or to ExampleRun.PlayIn with a chosen save
 * folder, and gets back the printed transcript as one string. The checks then run on that text:
 * InOrder confirms that lines appear in sequence, and substrings cut at "> command" echo lines
 * narrow the checks to one part of the session. Two runs that share one save folder check what
 * carries over between launches.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Purchases, social services, the tutorial, the debug panel, the back key and statistics, each
/// played from the start on the example's own typed commands, as a player would.
/// </summary>
public class ServiceJobTests
{
    /// <summary>
    /// Asserts that the parts are printed in this order.
    /// </summary>
    static void InOrder(string output, params string[] parts)
    {
        // The search start moves forward after each match, so every part has to appear after the
        // end of the one before it.
        int at = 0;
        foreach (string part in parts)
        {
            // Ordinal matching compares exact characters, so culture settings cannot change
            // whether a line matches.
            int found = output.IndexOf(part, at, StringComparison.Ordinal);
            // The failure message includes the whole transcript, so a failing run can be read
            // without running it again.
            Assert.True(found >= 0, "Not printed (in order): " + part + "\n" + output);
            // Moving past the whole match means a repeated part must really be printed twice. For
            // example, in "ab ab" the parts "ab","ab" are found at 0 and then at 3.
            at = found + part.Length;
        }
    }

    [Fact]
    public void NoAdsPurchaseAndRestoreFailUnpaidAndTheButtonStays()
    {
        string output = ExampleRun.Play("wait 0.5", "click NoAdsButton", "show");
        // The restore and init lines come before the click echo, so the restore happens at
        // start-up. The final show must still list NoAdsButton after the failed purchase.
        InOrder(output, "PSDK billing: restore (nothing to restore)", "OnBillingInit: noads isPurchased = False",
            "Billing Purchase Restored::False", "> click NoAdsButton", "PSDK billing: purchase noads (fails", "> show", "MenuHud/NoAdsButton [button]");
    }

    [Fact]
    public void SocialLeaderboardAchievementsMoreAppsRateUsAndEachNoInternetNotice()
    {
        string output = ExampleRun.Play("wait 0.5", "click SettingsButton", "click SocialDisconnectButton", "click SocialConnectButton",
            "show", "click CloseSettingsButton", "wait 0.2", "click LeaderboardButton", "click AchievementsButton", "click MoreAppsButton",
            "wait 1.2", "click RateUsButton", "click PlayButton", "wait 0.2", "click PauseButton", "click HomeButton",
            "network off", "click LeaderboardButton", "click NoInternetOkButton", "click AchievementsButton", "click NoInternetOkButton",
            "click MoreAppsButton", "click NoInternetOkButton", "click RateUsButton", "click NoInternetOkButton",
            "click SettingsButton", "click SocialDisconnectButton", "click NoInternetOkButton", "show");
        // This ordering covers only the online half of the session, ending at the "> network off"
        // echo.
        InOrder(output, "PSDK social: sign out", "PSDK social: sign in as local player", "> show", "SettingsHud/SocialDisconnectButton [button]",
            "PSDK social: show leaderboard", "PSDK social: show achievements", "PSDK location: show moreApps", "MoreAppsEnded",
            "PSDK rate us: show", "PSDK social: achievement achievement_first_run", "> network off");
        // Offline every button shows the notice (else its OK button is not there to tap) and does nothing else.
        Assert.DoesNotContain("No shown button", output);
        // InOrder above has already required "> network off", so IndexOf finds it here and
        // Substring does not get -1.
        string offline = output.Substring(output.IndexOf("> network off"));
        Assert.DoesNotContain("PSDK social:", offline);
        Assert.DoesNotContain("PSDK location: show", offline);
        Assert.DoesNotContain("PSDK rate us", offline);
        // LastIndexOf selects the listing from the last show, which comes after the offline
        // disconnect and its OK tap. The disconnect button is still listed and no notice is open.
        string last = offline.Substring(offline.LastIndexOf("> show"));
        Assert.Contains("SettingsHud/SocialDisconnectButton [button]", last);
        Assert.DoesNotContain("NoInternetHud", last);
    }

    [Fact]
    public void FirstRunIsTheTutorialAndHowToPlayReplaysIt()
    {
        string output = ExampleRun.Play("wait 0.5", "click PlayButton", "wait 2.8", "hold 2", "wait 2.5", "click PauseButton", "click HomeButton",
            "click HowToPlayButton", "show", "click CloseHowToPlayButton", "click HowToPlayButton", "click ReplayTutorialButton");
        // The second "tutorialStepName=Started" must come after "Flow: ENTER RUN" from the replay,
        // so the first run's tutorial line cannot satisfy it.
        InOrder(output, "tutorialStepName=Started", "> hold 2", "tutorialStepName=Round1", "tutorialStepName=Completed",
            "> click HowToPlayButton", "> show", "HowToPlayHud/ReplayTutorialButton [button]", "> click ReplayTutorialButton",
            "Flow: ENTER RUN", "tutorialStepName=Started");
        Assert.DoesNotContain("No shown button", output);
    }

    [Fact]
    public void DebugPanelEditsSavesLoadsResetsAndPreviewsBounces()
    {
        string output = ExampleRun.Play("wait 0.5", "click PlayButton", "wait 3.5", "click PauseButton", "click HomeButton", "show",
            "click DebugButton", "type gameSpeedFreeParamPanel/InputField 2", "click PlusButton", "click godModeTogglePanel/Toggle",
            "type xVelocityRangeFloatRangePanel/InputFieldMax 7", "type minVelocityScaleVectorPanel/InputFieldX 1.5", "click SaveButton",
            "click MinusButton", "click godModeTogglePanel/Toggle", "type xVelocityRangeFloatRangePanel/InputFieldMax 9",
            "type minVelocityScaleVectorPanel/InputFieldX 3", "click LoadButton", "click UpdateTrajectoriesButton",
            "click ShowTrajectoriesButton", "click ResetGameButton", "show");
        // Only the text before the debug panel opens is checked here, so this Best belongs to the
        // 3.5-second run.
        Assert.Matches(@"Best: [1-9]", output.Substring(0, output.IndexOf("> click DebugButton")));
        string last = output.Substring(output.LastIndexOf("> show"));
        // After typing 2 and pressing Plus, Save stores the field. The changes made after Save
        // (Minus, toggle off, 9, 3) are undone by Load, so the expected 2.1 is the saved value.
        Assert.Contains("gameSpeedFreeParamPanel/InputField [input 2.1]", last);
        Assert.Contains("godModeTogglePanel/Toggle [toggle on]", last);
        Assert.Contains("xVelocityRangeFloatRangePanel/InputFieldMax [input 7]", last);
        Assert.Contains("minVelocityScaleVectorPanel/InputFieldX [input 1.5]", last);
        // ResetGameButton brings the score and the best back to zero, as the last listing shows.
        Assert.Contains("Score: 0 Best: 0", last);
        // The three bounce previews: left, straight up, right.
        Assert.Equal(3, Regex.Matches(output, "StartPoint=").Count);
        // The brackets and the dot are escaped, so the text matches literally. Only the start
        // point and the leading digits of the end point are checked for the left and right
        // previews; the third preview is only counted.
        Assert.Matches(@"StartPoint= \[-1,0 \] EndPoint= \[-7\.5", output);
        Assert.Matches(@"StartPoint= \[1,0 \] EndPoint= \[7\.5", output);
        Assert.DoesNotContain("No shown button", output);
    }

    [Fact]
    public void BackKeyInEachStateAndLeavingAndComingBack()
    {
        // The back key is pressed in menu, debug, notice, play, pause, game-over and how-to-play
        // states, and around background/foreground cycles.
        string output = ExampleRun.Play("wait 0.5", "click SettingsButton", "back", "wait 0.2",
            "click DebugButton", "type graceBouncesFreeParamPanel/InputField 0", "back",
            "network off", "click LeaderboardButton", "back", "network on",
            "click PlayButton", "wait 0.3", "back", "back", "wait 0.4", "back", "click PauseSettingsButton", "back", "click ResumeButton", "wait 0.4",
            "click PauseButton", "click HomeButton", "back", "wait 0.3", "click HowToPlayButton", "back",
            "click PlayButton", "wait 0.3", "background", "foreground", "show", "click ResumeButton", "wait 6", "back", "wait 1.5",
            "click PlayButton", "wait 0.3", "background", "foreground restart", "wait 0.1", "show", "back");
        // The closing "Application.Quit" follows the back press on the main menu after the restart
        // path.
        InOrder(output, "state=Menu menuState=MenuSettings", "menuHud.SetActive(true)",
            "state=Menu menuState=Debug", "DebugButtonClicked state=Debug", "state=Menu menuState=NoInternet",
            "state=Play menuState=InRun", "run_paused", "state=Pause menuState=InRun", "run_resumed", "state=Play menuState=InRun",
            "> click PauseSettingsButton", "state=Pause menuState=InRun", "> click ResumeButton", "run_resumed",
            "gameoverHud.SetActive(true)", "state=Menu menuState=GameOver", "menuHud.SetActive(true)", "state=Menu menuState=HowToPlay",
            "> foreground", "HandleReturnFromBackgroundNewSession state=InRun", "run_paused", "> show", "PauseHud/ResumeButton [button]",
            "state=LoseDialog menuState=ReviveCount", "OnRunExit", "> foreground restart", "HandleReturnFromBackgroundRestartApp",
            "PrepareSceneAfterDataLoad", "> show", "MenuHud/PlayButton [button]", "state=Menu menuState=Main", "Application.Quit");
        Assert.DoesNotContain("No shown button", output);
    }

    [Fact]
    public void StatisticsAndBestScoreKeptAfterRestart()
    {
        // Both runs use this folder, so the second launch reads what the first saved.
        string dir = ExampleRun.NewSaveDir();
        string first = ExampleRun.PlayIn(dir, "wait 0.5", "click PlayButton", "wait 3.5", "click PauseButton", "click HomeButton", "show");
        // Groups[1] holds the digits after the first "Best: " in the first transcript.
        string best = Regex.Match(first, @"Best: (\d+)").Groups[1].Value;
        Assert.NotEqual("0", best);
        string second = ExampleRun.PlayIn(dir, "wait 0.5", "show", "click PlayButton", "wait 0.2", "click PauseButton", "click HomeButton");
        // The best score from the first launch must be shown on the menu and in the new run's
        // score line.
        InOrder(second, "> show", "MenuHud/HowToPlayButton [button]", "GameScreen/BestScoreText: " + best, "Score: 0 Best: " + best);
        // Sent once per install: the achievement and the store's automatic restore.
        Assert.DoesNotContain("first_run", second);
        // Neither line may appear in the second launch, so each is sent only once for a save
        // folder.
        Assert.DoesNotContain("PSDK billing: restore", second);
    }
}
