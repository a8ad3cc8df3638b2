using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The start, a run, pause, a miss and revive, game over and settings, played through the example
/// program on typed commands, as a player would.
/// </summary>
public class RunJobTests
{
    /// <summary>
    /// What each "show" printed, in order: the lines after its echo up to the next command.
    /// </summary>
    static string[] Shows(string output)
    {
        return Regex.Split(output, @"^> ", RegexOptions.Multiline)
            .Where(part => part.StartsWith("show")).ToArray();
    }

    /// <summary>
    /// Debug panel: the ball launched straight up (no sideways speed, a fixed rise) at double speed,
    /// so every landing is perfect and the score climbs; then Play.
    /// </summary>
    static string[] StraightUp(params string[] more)
    {
        return new[] { "wait 0.5", "click DebugButton",
            "type xVelocityRangeFloatRangePanel/InputFieldMin 0", "type xVelocityRangeFloatRangePanel/InputFieldMax 0",
            "type yVelocityAddFloatRangePanel/InputFieldMax 0.1", "type gameSpeedFreeParamPanel/InputField 2",
            "type ftueGraceGameSpeedFreeParamPanel/InputField 2" }.Concat(more).Append("click DebugCloseButton")
            .Append("click PlayButton").ToArray();
    }

    [Fact]
    public void Start_LoadsData_StartsKit_ShowsMenuWithBestScoreAndMusic()
    {
        string save = ExampleRun.NewSaveDir();
        ExampleRun.PlayIn(save, "wait 0.5", "click PlayButton", "wait 5");
        string output = ExampleRun.PlayIn(save, "wait 0.5", "show");

        foreach (string line in new[] { "DataHolder LoadData complete", "PSDK: setup", "OnPsdkResumed.NewSession",
            "PSDKWrapper OnPsdkReady", "PSDK banner: show", "PSDK billing: init", "PSDK social: sign in as local player", "Sound: intro" })
        {
            Assert.Contains(line, output);
        }
        string menu = Shows(output).Single();
        Assert.Contains("MenuHud/PlayButton [button]", menu);
        Assert.Contains("GameScreen/BestScoreText: 30", menu);
    }

    /// <summary>
    /// With the ball launched straight up the tutorial ends by itself and every landing is perfect,
    /// so a streak starts combo mode; one short hold then slides the platform away for a side hit.
    /// </summary>
    [Fact]
    public void Run_BouncesScoreComboAndSideHit()
    {
        string output = ExampleRun.Play(StraightUp().Concat(new[] { "wait 10.9", "show", "hold 0.15", "wait 2", "show" }).ToArray());

        string beforeHold = output.Substring(0, output.IndexOf("> hold"));
        Assert.Contains("tutorialStepName=Round1", beforeHold);
        Assert.Contains("tutorialStepName=Completed", beforeHold);
        Assert.Contains("lr enabled", beforeHold);
        Assert.Contains("Sound: score_line", beforeHold);
        Assert.Contains("Sound: hit_perfect", beforeHold);
        Assert.Contains("Sound: combo_on", beforeHold);
        Assert.DoesNotContain("Sound: hit_sides", beforeHold);
        string afterHold = output.Substring(output.IndexOf("> hold"));
        Assert.Contains("Sound: platform_break", afterHold);
        Assert.Contains("Sound: hit_sides", afterHold);
        string[] shows = Shows(output);
        int score = int.Parse(Regex.Match(shows[0], @"GameHud/ScoreText: (\d+)").Groups[1].Value);
        Assert.True(score >= 90, shows[0]);
        Assert.Contains("Score: " + score + " ", shows[0]);
        Assert.Matches(@"ComboPanel/ComboText: \+\d+", shows[0]);
    }

    [Fact]
    public void Pause_ByButtonAndBackKey_ResumeAndExit()
    {
        string output = ExampleRun.Play("wait 0.5", "click PlayButton", "wait 1",
            "click PauseButton", "show", "wait 1", "click ResumeButton", "wait 0.5", "show",
            "back", "show", "back", "wait 0.5", "show",
            "click PauseButton", "click ExitButton", "wait 0.5", "show");

        string[] shows = Shows(output);
        foreach (int paused in new[] { 0, 2 })
        {
            Assert.Contains("PauseHud/ResumeButton [button]", shows[paused]);
            Assert.DoesNotContain("GameHud/PauseButton", shows[paused]);
        }
        foreach (int resumed in new[] { 1, 3 })
        {
            Assert.Contains("GameHud/PauseButton [button]", shows[resumed]);
            Assert.DoesNotContain("PauseHud", shows[resumed]);
        }
        Assert.Contains("exitFromPause=True", output);
        Assert.Contains("MenuHud/PlayButton [button]", shows[4]);
        Assert.DoesNotContain("GameHud", shows[4]);
    }

    /// <summary>
    /// The tutorial run launches the untouched ball sideways past the platform: a miss each time.
    /// </summary>
    [Fact]
    public void Miss_ReviveByEitherVideo_Skip()
    {
        string output = ExampleRun.Play("wait 0.5", "click PlayButton", "wait 6.5", "show",
            "click ReviveAdButton", "wait 1.5", "show", "click PauseButton", "click ExitButton", "wait 0.5",
            "click PlayButton", "wait 6.5", "click ReviveVideoButton", "wait 1.5", "click TapAfterRVButton", "wait 0.5", "show",
            "click PauseButton", "click ExitButton", "wait 0.5",
            "click PlayButton", "wait 6.5", "click SkipReviveButton", "wait 2.5", "show");

        string[] shows = Shows(output);
        Assert.Contains("ReviveHud/ReviveAdButton [button]", shows[0]);
        Assert.Contains("ReviveHud/ReviveVideoButton [button]", shows[0]);
        Assert.Contains("ReviveHud/SkipReviveButton [button]", shows[0]);
        Assert.Contains("ReviveHud/ReviveScoreText: 30", shows[0]);
        Assert.Matches(@"ReviveCounterText: (9|10)\n", shows[0]);
        foreach (int revived in new[] { 1, 2 })
        {
            Assert.Contains("GameHud/PauseButton [button]", shows[revived]);
            Assert.DoesNotContain("ReviveHud", shows[revived]);
            Assert.DoesNotContain("TapAfterRVHud", shows[revived]);
        }
        Assert.Equal(2, Regex.Matches(output, "missionStartedType=revived").Count);
        Assert.Contains("PSDK rewarded video: watched", output);
        Assert.Contains("PSDK location: show preLevel", output);
        Assert.Contains("MenuHud/PlayButton [button]", shows[3]);
        Assert.DoesNotContain("ReviveHud", shows[3]);
        // The skipped revive was offered; the taken ones were used.
        Assert.Contains("revive_status=offered_yes_clciked_no", output);
        Assert.Equal(2, Regex.Matches(output, "revive_status=offered_yes_clicked_yes").Count);
    }

    /// <summary>
    /// On a save with three records (best 30), a climbing score (1 s revive countdown, setup kept
    /// by Save) ends by a long hold at the 4th record: game over shows score and best, settings,
    /// then closing brings the rate-us prompt, closed for good by "never". On a later start, with
    /// the count set so the next record is the 7th, it is not shown.
    /// </summary>
    [Fact]
    public void GameOver_ScoreAndBest_SettingsAndCloseToMenu_RateUsOnRecordUntilNever()
    {
        string save = ExampleRun.NewSaveDir();
        string prefs = Path.Combine(save, "PlayerPrefs.json");
        File.WriteAllText(prefs, "{ \"ScoreRecord\": 30, \"StatMaxInRun_Score\": 30, \"NumberOfHighScores\": 3 }");
        string output = ExampleRun.PlayIn(save, StraightUp("type reviveCounterSecondsFreeParamPanel/InputField 1",
            "click SaveButton").Concat(new[] { "wait 6.5", "hold 0.5", "wait 3", "show",
            "click GameoverSettingsButton", "show", "click CloseSettingsButton", "wait 0.5", "show",
            "click TapToContinueImage", "wait 1", "show", "click RateUsNeverButton", "show" }).ToArray());
        string kept = File.ReadAllText(prefs);
        File.WriteAllText(prefs, kept.Replace("\"NumberOfHighScores\": 4", "\"NumberOfHighScores\": 6"));
        string again = ExampleRun.PlayIn(save, "wait 0.5", "click DebugButton", "click LoadButton", "click DebugCloseButton",
            "click PlayButton", "wait 4.5", "hold 0.5", "wait 2", "show", "click TapToContinueImage", "wait 1", "show");

        string[] shows = Shows(output);
        string score = Regex.Match(shows[0], @"GameoverScoreText: (\d+)").Groups[1].Value;
        Assert.True(int.Parse(score) > 50, shows[0]);
        Assert.Contains("GameoverBestScoreText: BEST: " + score + "\n", shows[0]);
        Assert.Contains("Panel/TapToContinueImage [button]", shows[0]);
        Assert.DoesNotContain("ReviveHud", shows[0]);
        Assert.Contains("SettingsHud/CloseSettingsButton [button]", shows[1]);
        Assert.Contains("Panel/TapToContinueImage [button]", shows[2]);
        Assert.DoesNotContain("SettingsHud", shows[2]);
        Assert.Contains("RateUsHud/RateUsNeverButton [button]", shows[3]);
        Assert.DoesNotContain("Gameover", shows[3]);
        Assert.Contains("MenuHud/PlayButton [button]", shows[4]);
        Assert.DoesNotContain("RateUsHud", shows[4]);
        Assert.Contains("\"NumberOfHighScores\": 4", kept);

        string[] later = Shows(again);
        Assert.True(int.Parse(Regex.Match(later[0], @"GameoverScoreText: (\d+)").Groups[1].Value) > int.Parse(score), later[0]);
        Assert.Contains("\"NumberOfHighScores\": 7", File.ReadAllText(prefs));
        Assert.Contains("MenuHud/PlayButton [button]", later[1]);
        Assert.DoesNotContain("RateUsHud", later[1]);
    }

    [Fact]
    public void Settings_FromMenuAndPause_TogglesKeptAfterRestart_Links()
    {
        string save = ExampleRun.NewSaveDir();
        string output = ExampleRun.PlayIn(save, "wait 0.5", "click SettingsButton", "show",
            "click MusicOnButton", "click SoundOnButton", "click VibrateOnButton",
            "click TermsOfUseButton", "click PrivacyPolicyButton", "click CloseSettingsButton", "wait 0.5", "show",
            "click PlayButton", "wait 1", "click PauseButton", "click PauseSettingsButton", "show",
            "click CloseSettingsButton", "show");
        string restart = ExampleRun.PlayIn(save, "wait 0.5", "click SettingsButton", "show", "click MusicOffButton");

        string[] shows = Shows(output);
        Assert.Contains("SettingsHud/MusicOnButton [button]", shows[0]);
        Assert.Contains("SettingsHud/SoundOnButton [button]", shows[0]);
        Assert.Contains("SettingsHud/VibrateOnButton [button]", shows[0]);
        Assert.DoesNotContain("MenuHud", shows[0]);
        Assert.Contains("OpenURL: https://games.example/terms_of_use", output);
        Assert.Contains("OpenURL: https://games.example/privacy_policy", output);
        Assert.Contains("MenuHud/PlayButton [button]", shows[1]);
        Assert.DoesNotContain("SettingsHud", shows[1]);
        Assert.Contains("SettingsHud/MusicOffButton [button]", shows[2]);
        Assert.DoesNotContain("PauseHud", shows[2]);
        Assert.Contains("PauseHud/ResumeButton [button]", shows[3]);
        Assert.DoesNotContain("SettingsHud", shows[3]);
        // Sound off: no more button clicks are heard once it was turned off.
        string afterSoundOff = output.Substring(output.IndexOf("Sound turned off"));
        Assert.DoesNotContain("Sound: ui_button", afterSoundOff);

        string kept = Shows(restart).Single();
        Assert.Contains("SettingsHud/MusicOffButton [button]", kept);
        Assert.Contains("SettingsHud/SoundOffButton [button]", kept);
        Assert.Contains("SettingsHud/VibrateOffButton [button]", kept);
        Assert.Contains("Music turned on", restart);
    }
}
