/*
 * Runs the game's on-screen flow. It switches the menu, in-run, pause, revive, game-over,
 * settings, rate-us, no-internet and restore panels on and off as a run starts, is lost, revived
 * or left. Run callbacks inherited from TTBehaviour, scene button handlers and static events from
 * InputListener and PSDKWrapper read and write the shared gameFlow.menuState, which decides which
 * handler may act. Closing animations are finished by Invoke-scheduled methods after fixed delays,
 * so the state is often moved to an intermediate value first to block repeat taps. Best score,
 * high-score count and the rate-us opt-out persist through TTPlayerPrefs. Ads, purchases,
 * analytics and social calls go through the psdk wrapper and AdManager.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    public class TTHudManager : TTBehaviour
    {
        //Game Elements
        [Header("Game Elements")]
        public PerformanceLevelController performanceLevelController;
        public InputListener inputListener;
        public NetworkCheck networkCheck;
        /// <summary>
        /// Assigned in Awake from PSDKWrapper.Instance; every analytics, ad, billing and social
        /// call below goes through this reference, so nothing may use it before Awake has run.
        /// </summary>
        PSDKWrapper psdk;
        public TTDebugManager debugManager;

        // Main Huds
        [Header("Main Huds")]
        public RectTransform mainScreen;
        public RectTransform gameScreen;

        public GameObject menuHud;
        public GameObject gameHud;
        public GameObject gameoverHud;
        public GameObject settingsHud;
        public GameObject pauseHud;
        public GameObject reviveHud;
        public GameObject debugDialog;
        public GameObject noInternetHud;
        public GameObject rateUsHud;
        public GameObject blackFaderForRunStart;
        public GameObject splashResetHud;
        public GameObject appStartBlackPanel;
        public GameObject restorePurchaseHud;
        public GameObject tapAfterRVHud;
        public GameObject howToPlayHud;
        public ReviveCountdownProgressBar reviveCounter;
        public Logo logo;

        //Buttons
        [Header("Buttons")]
        public GameObject socialConnectButton;
        public GameObject socialDisconnectButton;
        public GameObject musicIsOnButton;
        public GameObject musicIsOffButton;
        public GameObject soundIsOnButton;
        public GameObject soundIsOffButton;
        public GameObject vibrateIsOnButton;
        public GameObject vibrateIsOffButton;
        public GameObject pauseButton;
        public GameObject noAdsButton;
        public GameObject restorePurcahseButton;
        public GameObject debugButton;
        public GameObject howToPlayButton;


        //Texts
        [Header("Texts")]
        public Text buildVersionText;
        public Text gameScoreText;
        public Text gameBestScoreText;
        public Text reviveScoreText;
        public Text reviveBestScoreText;
        public Text gameoverScoreText;
        public Text gameoverBestScoreText;
        public Text restorePurchaseText;

        public GameObject levelLoadingText;
        public GameObject reviveNewHighscoreGO;
        public GameObject reviveBestScoreGO;
        public GameObject gameoverNewHighscoreGO;
        public GameObject gameoverBestScoreGO;

        public Color scoreColor;
        public Color bestScoreColor;
        public GameObject gameBestScoreIcon;

        // Transitions
        [Header("Animators")]
        public Animator settingsAnimator;
        public Animator pauseAnimator;
        public Animator reviveAnimator;
        public Animator gameoverAnimator;
        public Animator menuParticlesAnimator;
        public AnimationCurve someLieCurve;

        /// <summary>
        /// Both events start with an empty delegate, so the handlers raise them without a null
        /// check even when nobody has subscribed.
        /// </summary>
        public static event Action OnSettingsOpened = delegate { };
        public static event Action OnSettingsClosed = delegate { };

        /// <summary>
        /// Set when the run is being left by choice (exit from pause, skipped or expired revive).
        /// OnRunExit reads it to mark the run as quit and to go straight back to the menu instead
        /// of the game-over panel.
        /// </summary>
        private bool exitFromPause;
        /// <summary>
        /// Checked after an interstitial or the rate-us panel closes to decide between entering a
        /// run and returning to the main menu; cleared whenever it is consumed and on restart-app
        /// handling.
        /// </summary>
        private bool startRunAfterInstertitial;
        /// <summary>
        /// Chooses the game-over animator trigger: "Idle" when the revive panel was already on
        /// screen this run, "Open" otherwise.
        /// </summary>
        private bool reviveHudWasDisplayed;
        /// <summary>
        /// Best score from earlier runs, loaded from the "ScoreRecord" pref. It changes only in
        /// OnRunExit, so during a run OnScoreUpdate compares the live score against the previous
        /// best rather than against itself.
        /// </summary>
        private int scoreRecord;
        private bool recordReachedInRun;
        /// <summary>
        /// Count of runs that set a new best, persisted as "NumberOfHighScores"; ShouldShowRateUs
        /// uses it to space out rate-us prompts.
        /// </summary>
        private int numberOfHighScores;
        /// <summary>
        /// Result of the last OnRunExit record check, kept so ShouldShowRateUs, which runs later,
        /// can see whether the run just finished was a new best.
        /// </summary>
        private bool isScoreRecord;
        /// <summary>
        /// Rate-us thresholds: the run score must be above 50, at least 4 records must exist, and
        /// the prompt then repeats every 3 further records.
        /// </summary>
        private const int rateUsMinimumScore = 50;
        private const int rateUsMinHighScores = 4;
        private const int rateUsHighScoresStep = 3;
        /// <summary>
        /// True during the pause panel's 0.3 second close animation, so repeated resume taps
        /// schedule DelayedResume only once.
        /// </summary>
        private bool isClosePauseAnimationActive;
        /// <summary>
        /// Revive offers left in the current run. It is 1 at run start, drops to 0 when the revive
        /// panel is shown, and a second loss in the same run then exits directly. Only whole values
        /// are stored, so the exact comparison with 1 holds.
        /// </summary>
        private float reviveNum = 1f;
        /// <summary>
        /// Set when the revive countdown runs out. It makes OnRunExit open the game-over panel, and
        /// makes the later interstitial callback restore the menu without exiting the run a second
        /// time.
        /// </summary>
        private bool interstitialNeededAfterReviveExpired;
        /// <summary>
        /// Set by the PSDK restart event and polled in Update, so the restart handling runs later
        /// inside this object's own frame update rather than inside the event callback.
        /// </summary>
        private bool pendingHandleReturnFromBackgroundRestartApp;
        /// <summary>
        /// Defaults to Undefined, so OnRVSuccess ignores rewarded-video completions until
        /// WatchRVForContinueDelayed sets ContinueGame.
        /// </summary>
        private RVReason rvReason;
        /// <summary>
        /// Pausing does not change menuState when settings open over the pause panel, so this flag
        /// is the only record that settings are showing in that case; escape handling and
        /// CloseSettingsButtonClicked depend on it.
        /// </summary>
        private bool settingHudIsOpen;

        /// <summary>
        /// Subscribes to static events, so each handler runs on this instance whenever the input
        /// listener or the SDK wrapper raises the event; called once from Awake.
        /// </summary>
        void SetInputs()
        {
            InputListener.TouchScreen += PlayerTouchScreen;
            InputListener.EscapePressed += OnEscapePressed;
            PSDKWrapper.ReturnFromBackgroundNewSession += HandleReturnFromBackgroundNewSession;
            PSDKWrapper.ReturnFromBackgroundRestartApp += HandleReturnFromBackgroundRestartApp;
            PSDKWrapper.PSDKReadyEvent += PSDKWrapper_PSDKReadyEvent;
            OnScoreUpdated += OnScoreUpdate;
        }

        public override void Awake()
        {
            // Turned on before anything else so the screen stays covered until
            // PrepareSceneAfterDataLoad, called from Start, turns it off.
            appStartBlackPanel.SetActive(true);
            base.Awake();
            SetInputs();

            Application.targetFrameRate = 60;
            Time.timeScale = 1;

            // The SDK core is initialised here, before Start subscribes to billing and social
            // events and before any button can reach psdk.
            psdk = PSDKWrapper.Instance;
            psdk.InitializePSDKCore();

            // Data must be loaded here because Start reads dataHolder.psdkData and
            // PrepareSceneAfterDataLoad reads stats and buildVersion.
            dataHolder.LoadData("1.0");

            ApplySafeArea();
        }

        /// <summary>
        /// Converts the pixel rectangle from Screen.safeArea into normalised anchors for both root
        /// screens, clamped to 0..1. Example: on a 1125x2436 screen with an area starting at y=102
        /// and 2232 high, anchorMin.y = 102/2436 ≈ 0.04 and anchorMax.y = 2334/2436 ≈ 0.96, so both
        /// screens skip the top and bottom strips.
        /// </summary>
        private void ApplySafeArea()
        {
            Rect safeArea = Screen.safeArea;
            Vector2 anchorMin = safeArea.position;
            Vector2 anchorMax = safeArea.position + safeArea.size;

            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;

            // The four clamps keep the anchors inside the parent even if the reported area reaches
            // past the screen edges.
            if (anchorMin.x <= 0.0f)
            {
                anchorMin.x = 0.0f;
            }

            if (anchorMin.y <= 0.0f)
            {
                anchorMin.y = 0.0f;
            }

            if (anchorMax.x >= 1.0f)
            {
                anchorMax.x = 1.0f;
            }

            if (anchorMax.y >= 1.0f)
            {
                anchorMax.y = 1.0f;
            }

            mainScreen.anchorMin = anchorMin;
            mainScreen.anchorMax = anchorMax;
            gameScreen.anchorMin = anchorMin;
            gameScreen.anchorMax = anchorMax;

            Debug.Log("Set safe area anchorMin: x=" + anchorMin.x.ToString("F2") + " y=" + anchorMin.y.ToString("F2"));
            Debug.Log("Set safe area anchorMax: x=" + anchorMax.x.ToString("F2") + " y=" + anchorMax.y.ToString("F2"));
        }

        public void Start()
        {
            // Social sign-in events are wired only when psdkData reports IsGP; elsewhere the
            // connect and disconnect buttons are updated only by the settings and button handlers.
            if (dataHolder.psdkData.IsGP)
            {
                PSDKWrapper.onSocialAuthenticate += OnSocialAuthenticate;
                PSDKWrapper.onSocialSignOut += OnSocialSignout;
            }

            // Shows the main menu and hides every other panel, then removes the start-up black
            // panel shown in Awake.
            PrepareSceneAfterDataLoad();

            audioManager.StartBGMusic();
            PSDKWrapper.BillingPurchaseCompleted += BillingPurchaseCompleted;
            PSDKWrapper.BillingPurchaseFailed += BillingPurchaseFailed;
            PSDKWrapper.NotifyOnBillingPurchaseRestored += BillingPurchaseRestored;
            PSDKWrapper.OnBillingInit += OnBillingInit;

            psdk.networkCheck = networkCheck;

            // Start always ends in the Main menu state; the first PSDK ready event sets Main again
            // and logs the main screen.
            gameFlow.menuState = TTGameFlow.MenuState.Main;
        }

        void Update()
        {
            // Runs the deferred restart handling at most once per request, because
            // DelayedHandleReturnFromBackgroundRestartApp clears this flag before starting the
            // coroutine.
            if (pendingHandleReturnFromBackgroundRestartApp)
            {
                DelayedHandleReturnFromBackgroundRestartApp();
            }
        }

        /// <summary>
        /// Puts every panel back into its main-menu state. Called from Start and from the
        /// restart-app coroutine, so it has to reset all panels and not just the ones visible at
        /// launch.
        /// </summary>
        public void PrepareSceneAfterDataLoad()
        {
            PSDKWrapper.NativeLog("TTHudManager PrepareSceneAfterDataLoad");
            appStartBlackPanel.SetActive(false);
            Debug.Log("menuHud.SetActive(true)");
            menuHud.SetActive(true);
            // If menuState is GameOver this plays the close animation and hides the panel 0.25
            // seconds later; otherwise it hides the panel at once.
            CloseGameoverHud();

            gameHud.SetActive(false);
            settingsHud.SetActive(false);
            reviveHud.SetActive(false);
            pauseHud.SetActive(false);

            noInternetHud.SetActive(false);
            levelLoadingText.SetActive(false);
            restorePurchaseHud.SetActive(false);
            tapAfterRVHud.SetActive(false);
            rateUsHud.SetActive(false);

            // Replaces the inspector reference with the "DebugPanel" child of the menu panel found
            // by name; if that child is missing, .gameObject throws.
            debugDialog = menuHud.transform.Find("DebugPanel").gameObject;

            pauseButton.SetActive(false);
            blackFaderForRunStart.SetActive(false);

            gameBestScoreText.text = GetStatMaxInRun("Score").ToString();

            // The how-to-play button appears only after at least one run has been counted;
            // OnRunExit also turns it on once a run ends.
            if (GetStatValueTotal("Runs") > 0)
            {
                howToPlayButton.SetActive(true);
            }
            else
            {
                howToPlayButton.SetActive(false);
            }

            // Defaults to 0 on a fresh install, so any positive score in the first run counts as a
            // record.
            scoreRecord = TTPlayerPrefs.GetInt("ScoreRecord", 0);

            // reset caches etc - cause we may have just returned from RV
            performanceLevelController.Initialize();
            // Skipped while restartAppIsActive, so unloading assets does not happen in the middle
            // of the restart coroutine.
            if (!gameFlow.restartAppIsActive)
            {
                Resources.UnloadUnusedAssets();
            }

            SetSettingToggles();

            numberOfHighScores = TTPlayerPrefs.GetInt("NumberOfHighScores", 0);

            // Debug builds show the build version and debug button and initialise the debug panel
            // when a debug manager is assigned; release builds hide them and blank the version
            // text.
            if (Debug.isDebugBuild)
            {
                if (debugManager != null)
                {
                    debugManager.InitDebugPanel();
                }
                buildVersionText.gameObject.SetActive(true);
                buildVersionText.text = dataHolder.buildVersion;
                debugButton.SetActive(true);
            }
            else
            {
                buildVersionText.gameObject.SetActive(false);
                buildVersionText.text = string.Empty;
                debugButton.SetActive(false);
            }

            splashResetHud.SetActive(false);
        }

        /// <summary>
        /// Set to false on the first ready event, so later ready events, such as after a return
        /// from background, do not log the main screen again.
        /// </summary>
        private bool psdkReadyFirstTime = true;

        private void PSDKWrapper_PSDKReadyEvent()
        {
            Debug.Log("PSDKWrapper_PSDKReadyEvent psdkReadyFirstTime=" + psdkReadyFirstTime);
            if (psdkReadyFirstTime)
            {
                psdkReadyFirstTime = false;
                psdk.LogMainScreen();
                gameFlow.menuState = TTGameFlow.MenuState.Main;
            }
        }

        void SetSettingToggles()
        {
            Debug.Log("SetSettingToggles");
            soundIsOnButton.SetActive(TTUserSettings.SfxOn);
            soundIsOffButton.SetActive(!TTUserSettings.SfxOn);
            musicIsOnButton.SetActive(TTUserSettings.MusicOn);
            musicIsOffButton.SetActive(!TTUserSettings.MusicOn);

            vibrateIsOnButton.SetActive(TTUserSettings.VibratesOn);
            vibrateIsOffButton.SetActive(!TTUserSettings.VibratesOn);
        }

        /// <summary>
        /// Revive needs two checks: a minimum run score, then a share of the best score, truncated
        /// to an int. Example: minimum 20, percentage 50, best 90 gives a threshold of (int)(0.5 *
        /// 90) = 45, so a run score of 30 fails and 45 passes. A best of 0 makes the threshold 0,
        /// so only the minimum applies.
        /// </summary>
        public bool IsReviveThreasholdPassed()
        {
            int scoreDuringRun = GetStatValueInRun("Score");
            if (scoreDuringRun < dataHolder.generalData.reviveMinScoreRequirement)
            {
                return false;
            }
            float threashold = (int)(dataHolder.generalData.reviveBestScorePercentageRequirement * 0.01f * GetStatMaxInRun("Score"));
            return scoreDuringRun >= threashold;
        }

        /// <summary>
        /// Called when the post-run interstitial finishes, and directly with false from
        /// HandlePopupOnRunEnd when rate-us will be shown instead. The result only decides whether
        /// an ad view is logged.
        /// </summary>
        public void OnShowInterstitialAfterRunDone(bool result)
        {
            Debug.Log("OnShowInterstitialAfterRunDone state=" + gameFlow.menuState + " result=" + result);
            if (result)
            {
                psdk.LogEventAdShow();
            }
            
            // After an expired revive the run has already exited and the game-over panel was
            // closed, so only the menu visuals and Main state are restored; calling ExitRun again
            // is avoided by returning here.
            if(interstitialNeededAfterReviveExpired)
            {
                interstitialNeededAfterReviveExpired = false;
                gameFlow.menuState = TTGameFlow.MenuState.Main;
                logo.ReactivateInMenu();
                menuParticlesAnimator.gameObject.SetActive(true);
                exitFromPause = false;
                return;
            }

            gameFlow.ExitRun();
        }

        public void OnShowInterstitialAfterFailDone(bool result)
        {
            Debug.Log("OnShowInterstitialAfterFailDone state=" + gameFlow.menuState + " result=" + result);
            PauseGameMusicByPsdk(false);
            if (result)
            {
                psdk.LogEventAdShow();
            }
            OnRunLoseAfterInterstitial();
        }

        /// <summary>
        /// General interstitial callback: resumes music, logs a shown ad, then either starts the
        /// pending run or returns to Main.
        /// </summary>
        public void OnShowInterstitialDone( bool result )
        {
            Debug.Log("Psdk OnShowInterstitialDone result=" + result + " state=" + gameFlow.menuState);
            PauseGameMusicByPsdk(false);
            if(result)
            {
                psdk.LogEventAdShow();
            }
            if (startRunAfterInstertitial)
            {
                startRunAfterInstertitial = false;
                gameFlow.EnterRun();
            }
            else
            {
                gameFlow.menuState = TTGameFlow.MenuState.Main;
            }
        }

        #region TTBehaviour Inheritance
        /// <summary>
        /// Resets per-run HUD state: live score at 0 in the normal colour, best-score text instead
        /// of the record icon, and one revive offer available.
        /// </summary>
        public override void OnRunEnter()
        {
            // PlayButtonClicked has already switched to InRun before EnterRun, so this check only
            // moves Main to InRun for entries that did not come through it.
            if (gameFlow.menuState == TTGameFlow.MenuState.Main)
            {
                gameFlow.menuState = TTGameFlow.MenuState.InRun;
            }

            gameScoreText.text = "0";
            gameScoreText.color = scoreColor;
            gameBestScoreIcon.SetActive(false);
            gameBestScoreText.gameObject.SetActive(true);
            recordReachedInRun = false;

            menuHud.SetActive(false);
            gameHud.SetActive(true);

            reviveHudWasDisplayed = false;
            reviveNum = 1;

            psdk.LogEventRun();
            psdk.LogDDNAMissionStarted(false, GetStatMaxInRun("Score"));
        }

        public override void OnRunStart()
        {
            gameFlow.menuState = TTGameFlow.MenuState.InRun;

            pauseButton.SetActive(true);

            exitFromPause = false;
        }

        /// <summary>
        /// Does nothing while the restart coroutine is active, because that coroutine rebuilds the
        /// HUD itself through PrepareSceneAfterDataLoad.
        /// </summary>
        public override void OnRunExit()
        {
            Debug.Log("OnRunExit state=" + gameFlow.menuState);
            if (!gameFlow.restartAppIsActive)
            {
                pauseHud.SetActive(false);
                reviveHud.SetActive(false);
                gameHud.SetActive(false);
                howToPlayButton.SetActive(true);

                statisticsManager.CountStat("Runs", 1);

                int perfectBounces = GetStatValueInRun("PerfectBounces");
                int bounces = perfectBounces + GetStatValueInRun("SideBounces");
                // Share of perfect bounces, truncated to a whole percent: 3 perfect and 1 side
                // bounce give 4 bounces and (int)(100 * 3 / 4) = 75. With no bounces it is 0
                // instead of dividing by zero.
                int perfectBouncesPercentage = bounces > 0 ? (int)(100.0f * perfectBounces / bounces) : 0;

                int score = GetStatValueInRun("Score");
                // Strictly greater, so matching the previous best is not a record and does not
                // raise the high-score count.
                isScoreRecord = scoreRecord < score;
                if (isScoreRecord)
                {
                    scoreRecord = score;
                    TTPlayerPrefs.SetInt("ScoreRecord", score);
                    numberOfHighScores++;
                    TTPlayerPrefs.SetInt("NumberOfHighScores", numberOfHighScores);
                }

                // The default of -1 makes any line index of 0 or more a record on the first run.
                bool isScoreLineRecord = TTPlayerPrefs.GetInt("ScoreLineRecord", -1) < gameFlow.runMaxScoreLineIndex;
                if (isScoreLineRecord)
                {
                    TTPlayerPrefs.SetInt("ScoreLineRecord", gameFlow.runMaxScoreLineIndex);
                }

                // A run left from the pause menu or a skipped or expired revive is reported as
                // quit in the analytics event below.
                if (exitFromPause)
                {
                    gameFlow.isRunQuit = true;
                }

                psdk.LogEventPlayed(gameFlow.isRunQuit, bounces, perfectBouncesPercentage, score, isScoreRecord, gameFlow.runMaxScoreLineIndex, isScoreLineRecord, gameFlow.offeredRevives > 0, gameFlow.usedRevives > 0);

                Debug.Log("=== OnRunExit exitFromPause=" + exitFromPause + " BouncesAfterTutorial=" + GetStatValueTotal("BouncesAfterTutorial"));
                // Panel after a run: an expired revive always gets the game-over panel. A chosen
                // exit, or a player who has made fewer than graceBounces bounces after the
                // tutorial, goes straight to the menu. Every other run gets the game-over panel.
                if (interstitialNeededAfterReviveExpired)
                {
                    OpenGameoverHud();
                }
                else if (exitFromPause || GetStatValueTotal("BouncesAfterTutorial") < dataHolder.generalData.graceBounces)
                {
                    exitFromPause = false;
                    Debug.Log("menuHud.SetActive(true)");
                    menuHud.SetActive(true);
                    menuParticlesAnimator.gameObject.SetActive(true);
                    gameFlow.menuState = TTGameFlow.MenuState.Main;
                    logo.ReactivateInMenu();
                    exitFromPause = false;
                }
                else
                {
                    OpenGameoverHud();
                }
                // Music is resumed here because HandleInterstitialOnFail paused it when the run
                // was lost.
                PauseGameMusicByPsdk(false);
            }
        }

        public override void OnRunEnd()
        {

        }

        public override void OnRunPause()
        {
            pauseButton.SetActive(false);
            pauseHud.SetActive(true);
            psdk.LogRunPaused();
        }

        public override void OnRunResume()
        {
            pauseButton.SetActive(true);
            pauseHud.SetActive(false);
        }

        public override void OnRunContinue()
        {
            reviveHud.SetActive(false);
            gameFlow.menuState = TTGameFlow.MenuState.InRun;
            pauseButton.SetActive(true);
            psdk.LogDDNAMissionStarted(true, GetStatMaxInRun("Score"));
        }
        
        
        /// <summary>
        /// A loss during the restart coroutine is ignored; otherwise it goes to the revive-or-exit
        /// decision.
        /// </summary>
        public override void OnRunLose()
        {
            if(!gameFlow.restartAppIsActive)
            {
                HandleInterstitialOnFail();
            }
        }


        /// <summary>
        /// Fills the revive and game-over texts together, so the game-over panel already has the
        /// score if the revive is skipped; OpenGameoverHud later rewrites the best text with a
        /// "BEST: " prefix. It then uses up the single revive offer and shows the countdown panel.
        /// </summary>
        public void OnRunLoseAfterInterstitial()
        {
            if(!gameFlow.restartAppIsActive)
            {
                gameBestScoreText.text = GetStatMaxInRun("Score").ToString();
                reviveScoreText.text = GetStatValueInRun("Score").ToString();
                reviveBestScoreText.text = GetStatMaxInRun("Score").ToString();
                // recordReachedInRun was set by OnScoreUpdate when the live score passed the
                // stored best, so the record colour and "new highscore" marker match what the
                // player saw during the run.
                reviveScoreText.color = recordReachedInRun ? bestScoreColor : scoreColor;
                reviveNewHighscoreGO.SetActive(recordReachedInRun);
                reviveBestScoreGO.SetActive(!recordReachedInRun);
                gameoverScoreText.text = reviveScoreText.text;
                gameoverBestScoreText.text = reviveBestScoreText.text;
                gameoverScoreText.color = recordReachedInRun ? bestScoreColor : scoreColor;
                gameoverNewHighscoreGO.SetActive(recordReachedInRun);
                gameoverBestScoreGO.SetActive(!recordReachedInRun);

                gameoverScoreText.text = reviveScoreText.text;

                int perfectBounces = GetStatValueInRun("PerfectBounces");
                int bounces = perfectBounces + GetStatValueInRun("SideBounces");
                int perfectBouncesPercentage = bounces > 0 ? (int)(100.0f * perfectBounces / bounces) : 0;

                psdk.LogDDNAMissionFailed(gameFlow.usedRevives > 0, gameFlow.runMaxScoreLineIndex, perfectBouncesPercentage, GetStatValueInRun("Score"));

                Debug.Log("LOSE RUN: isAllowed=" + gameFlow.IsReviveAllowed);

                psdk.RequestUpdateLeaderboard(statisticsManager.GetStatValueInRun("Score"));

                // After this reviveNum is 0, so another loss in the same run makes
                // HandleInterstitialOnFail exit instead of offering a second revive.
                reviveNum--;
                ++gameFlow.offeredRevives;

                myLogo.SetActive(true);

                pauseButton.SetActive(false);
                reviveHud.SetActive(true);
                // ReviveCount is the state that SkipReviveClicked and ReviveCountExpired check
                // before acting, so only one of them can end the revive.
                gameFlow.menuState = TTGameFlow.MenuState.ReviveCount;
                reviveHudWasDisplayed = true;
                reviveCounter.StartCount();
            }
        }
        #endregion

        #region UI Actions

        public GameObject myLogo;
        public GameObject textTemp;
        
        /// <summary>
        /// Acts only in Main and moves to InRun at once, so a second tap before the run starts
        /// cannot enter the run twice. The menu particles get their close trigger and are turned
        /// off one second later.
        /// </summary>
        public void PlayButtonClicked()
        {
            textTemp.SetActive(false);
            myLogo.SetActive(false);
            Debug.Log("PlayButtonClicked state=" + gameFlow.menuState);
            if (gameFlow.menuState == TTGameFlow.MenuState.Main)
            {
                gameFlow.menuState = TTGameFlow.MenuState.InRun;
                PlaySound(SoundId.ui_button);
                menuParticlesAnimator.SetTrigger("close");
                psdk.LogTapToPlay();
                gameFlow.EnterRun();
                Invoke(nameof(TurnMenuParticlesOff), 1.0f);
            }
        }

        private void TurnMenuParticlesOff()
        {
            menuParticlesAnimator.gameObject.SetActive(false);
        }

        /// <summary>
        /// Swaps the menu panel for the how-to-play panel; the HowToPlay state lets escape and the
        /// close button return to Main.
        /// </summary>
        public void HowToPlayButtonClicked()
        {
            if (gameFlow.menuState == TTGameFlow.MenuState.Main)
            {
                PlaySound(SoundId.ui_button);
                
                howToPlayHud.SetActive(true);
                menuHud.SetActive(false); 

                gameFlow.menuState = TTGameFlow.MenuState.HowToPlay;
            }
        }

        public void CloseHowToPlayButtonClicked()
        {
            if (gameFlow.menuState == TTGameFlow.MenuState.HowToPlay)
            {
                PlaySound(SoundId.ui_button);
                howToPlayHud.SetActive(false);
                menuHud.SetActive(true);
                gameFlow.menuState = TTGameFlow.MenuState.Main;
            }
        }

        /// <summary>
        /// Forces Main before calling PlayButtonClicked, because from the how-to-play screen the
        /// state is HowToPlay and the play guard would reject it. The menu panel is not shown again
        /// because the run entry hides it anyway.
        /// </summary>
        public void ReplayTutorialButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            gameFlow.Tutorial_State = TTGameFlow.TutorialState.Repeat;
            gameFlow.menuState = TTGameFlow.MenuState.Main;
            howToPlayHud.SetActive(false);
            PlayButtonClicked();
        }

        public void PauseButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            gameFlow.PauseRun();
        }

        /// <summary>
        /// The pause panel gets 0.3 seconds to animate closed before DelayedResume asks gameFlow to
        /// resume.
        /// </summary>
        public void ResumeButtonClicked()
        {
            if (!isClosePauseAnimationActive)
            {
                PlaySound(SoundId.ui_button);
                pauseAnimator.SetTrigger("close");
                isClosePauseAnimationActive = true;
                psdk.LogRunResumed();
                Invoke("DelayedResume", 0.3f);
            }
        }

        void DelayedResume()
        {
            isClosePauseAnimationActive = false;
            gameFlow.ResumeRun();
        }

        /// <summary>
        /// Leaves the run directly with no delay or animation; OnRunExit then chooses the panel to
        /// show.
        /// </summary>
        public void HomeButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            inputListener.ButtonWasTapped();
            gameFlow.ExitRun();
        }

        /// <summary>
        /// Moving to ReviveCountExit blocks a second skip and the countdown expiry handler. After
        /// the 0.26 second close animation, HandlePopupOnRunEnd shows rate-us or an interstitial
        /// whose callback exits the run. Because exitFromPause is set, OnRunExit then returns to
        /// the menu.
        /// </summary>
        public void SkipReviveClicked()
        {
            if (gameFlow.menuState == TTGameFlow.MenuState.ReviveCount)
            {
                gameFlow.menuState = TTGameFlow.MenuState.ReviveCountExit;
                PlaySound(SoundId.ui_button);
                inputListener.ButtonWasTapped();
                reviveAnimator.SetTrigger("close");
                exitFromPause = true;
                Invoke("DelayedSkipRevive", 0.26f);
                logo.ReactivateInMenu();
                logo.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Exits the run right away. With interstitialNeededAfterReviveExpired set, OnRunExit opens
        /// the game-over panel, closing it later goes through HandlePopupOnRunEnd, and the
        /// interstitial callback then restores the menu.
        /// </summary>
        public void ReviveCountExpired()
        {
            if (gameFlow.menuState == TTGameFlow.MenuState.ReviveCount)
            {
                gameFlow.menuState = TTGameFlow.MenuState.ReviveCountExit;
                reviveAnimator.SetTrigger("close");
                exitFromPause = true;
                logo.ReactivateInMenu();
                logo.gameObject.SetActive(true);
                interstitialNeededAfterReviveExpired = true;
                gameFlow.ExitRun();
            }
        }

        void DelayedSkipRevive()
        {
            HandlePopupOnRunEnd();
        }

        /// <summary>
        /// Records the exit as the killing cause, logs the run as abandoned with its perfect-bounce
        /// percentage, and lets the pause panel animate for 0.3 seconds before exiting the run.
        /// </summary>
        public void ExitFromPauseButtonClicked()
        {
            PlaySound(SoundId.ui_button);

            TTPlayerPrefs.SetString("KillingObstacle", "ExitFromPause");

            exitFromPause = true;

            int perfectBounces = GetStatValueInRun("PerfectBounces");
            int bounces = perfectBounces + GetStatValueInRun("SideBounces");
            int perfectBouncesPercentage = bounces > 0 ? (int)(100.0f * perfectBounces / bounces) : 0;

            psdk.LogDDNAMissionAbandoned(gameFlow.usedRevives > 0, gameFlow.runMaxScoreLineIndex, perfectBouncesPercentage, GetStatValueInRun("Score"));
            pauseAnimator.SetTrigger("close");
            Invoke("DelayedExitFromPause", 0.3f);
        }

        void DelayedExitFromPause()
        {
            gameFlow.ExitRun();
        }

        /// <summary>
        /// When the revive expired, closing the game-over panel is the point where the post-run
        /// interstitial or rate-us runs; otherwise the menu is restored here.
        /// </summary>
        public void CloseGameoverHudButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            inputListener.ButtonWasTapped();
            gameFlow.RunState = TTGameFlow.IngameState.InMenu;
            CloseGameoverHud();
            if (interstitialNeededAfterReviveExpired == true)
            {
                HandlePopupOnRunEnd();
            }
            else
            {
                logo.ReactivateInMenu();
                menuParticlesAnimator.gameObject.SetActive(true);
                gameFlow.menuState = TTGameFlow.MenuState.Main;
            }
        }
        
        /// <summary>
        /// Example: with records counted 4, 7, 10 and so on, (count - 1) % 3 == 0 holds. A run that
        /// has just set a new best above 50 at count 4 shows the prompt; the same run at count 5
        /// does not. The "DontShowRateUs" pref switches it off for good.
        /// </summary>
        bool ShouldShowRateUs()
        {
            if(TTPlayerPrefs.GetBool("DontShowRateUs", false))
            {
                return false;
            }

            int score = statisticsManager.GetStatValueInRun("Score");
            if (isScoreRecord && score > rateUsMinimumScore && numberOfHighScores >= rateUsMinHighScores && (numberOfHighScores - 1) % rateUsHighScoresStep == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true unconditionally, so ShowRateUs always opens the in-game rate-us panel and
        /// never takes the psdk.RequestRateUs branch.
        /// </summary>
        bool ShouldRaiseRateUsHud()
        {
            return true;
        }

        void ShowRateUs()
        {
            if (!ShouldRaiseRateUsHud())
            {
                psdk.RequestRateUs(false);
            }
            else
            {
                OpenRateUsHud();
            }
        }

        /// <summary>
        /// Over the game-over panel it hides the tap-to-continue image and halves the rainbow
        /// image's alpha. CloseRateUsHud doubles it again, so the colour returns to its starting
        /// value only when both calls find the game-over panel active. The previous menu state is
        /// saved for the close handlers.
        /// </summary>
        private void OpenRateUsHud()
        {
            if (gameoverHud.activeInHierarchy)
            {
                gameoverHud.transform.Find("Panel").Find("TapToContinueImage").gameObject.SetActive(false);
                Color rainbowColor = gameoverHud.transform.Find("Panel").Find("Score").Find("RainbowImage").GetComponent<Image>().color;
                rainbowColor.a /= 2;
                gameoverHud.transform.Find("Panel").Find("Score").Find("RainbowImage").GetComponent<Image>().color = rainbowColor;
            }
            if (gameFlow.menuState == TTGameFlow.MenuState.Main)
            {
                menuHud.SetActive(false);
            }
            gameFlow.menuStateBeforeRateUs = gameFlow.menuState;
            gameFlow.menuState = TTGameFlow.MenuState.RateUs;
            rateUsHud.SetActive(true);
        }

        public void CloseRateUsHud()
        {
            rateUsHud.SetActive(false);
            if (gameoverHud.activeInHierarchy)
            {
                gameoverHud.transform.Find("Panel").Find("TapToContinueImage").gameObject.SetActive(true);
                Color rainbowColor = gameoverHud.transform.Find("Panel").Find("Score").Find("RainbowImage").GetComponent<Image>().color;
                rainbowColor.a *= 2;
                gameoverHud.transform.Find("Panel").Find("Score").Find("RainbowImage").GetComponent<Image>().color = rainbowColor;
            }
            // The menu panel is reshown only if rate-us covered the main menu; over the game-over
            // panel that panel stays as it is.
            if (gameFlow.menuStateBeforeRateUs == TTGameFlow.MenuState.Main)
            {
                menuHud.SetActive(true);
            }
            if (startRunAfterInstertitial)
            {
                startRunAfterInstertitial = false;
                gameFlow.EnterRun();
            }
            else
            {
                gameFlow.menuState = gameFlow.menuStateBeforeRateUs;
            }
        }

        /// <summary>
        /// Unlike CloseRateUsHud, this neither restores the game-over visuals nor reads
        /// gameoverHud.
        /// </summary>
        public void CloseRateUsHudWithNeverShowAgain()
        {
            rateUsHud.SetActive(false);
            if (gameFlow.menuStateBeforeRateUs == TTGameFlow.MenuState.Main)
            {
                menuHud.SetActive(true);
            }
            if (startRunAfterInstertitial)
            {
                startRunAfterInstertitial = false;
                gameFlow.EnterRun();
            }
            else
            {
                gameFlow.menuState = gameFlow.menuStateBeforeRateUs;
            }
            // ShouldShowRateUs checks this pref first, so no later run can trigger the prompt.
            TTPlayerPrefs.SetBool("DontShowRateUs", true);
        }
        

        /// <summary>
        /// Fills the score texts, chooses the entry animation, sets GameOver and requests an
        /// interstitial from AdManager each time the panel opens. reviveNum is reset to 1 here as
        /// well as at run start.
        /// </summary>
        public void OpenGameoverHud()
        {
            myLogo.SetActive(true);

            gameoverScoreText.text = statisticsManager.GetStatValueInRun("Score").ToString();
            gameoverBestScoreText.text = "BEST: " + statisticsManager.GetStatMaxInRun("Score");

            Debug.Log("gameoverHud.SetActive(true)");
            gameoverHud.SetActive(true);

            reviveNum = 1;

            if ( reviveHudWasDisplayed )
            {
                gameoverAnimator.SetTrigger("Idle");
            }
            else
            {
                gameoverAnimator.SetTrigger("Open");
            }

            gameFlow.menuState = TTGameFlow.MenuState.GameOver;
            logo.gameObject.SetActive(false);
            logo.ReactivateInMenu();
            AdManager.Instance.ShowInter();
        }
        
        /// <summary>
        /// The logo is turned on in both branches; the panel itself is hidden either now or after
        /// the 0.25 second close animation.
        /// </summary>
        public void CloseGameoverHud()
        {
            if(gameFlow.menuState == TTGameFlow.MenuState.GameOver)
            {
                gameoverAnimator.SetTrigger("Close");
                Invoke("DelayedCloseGameoverHud", 0.25f);
            }
            else
            {
                gameoverHud.SetActive(false);
                Debug.Log("menuHud.SetActive(true)");
                menuHud.SetActive(true);
            }
            logo.gameObject.SetActive(true);
        }

        /// <summary>
        /// Runs 0.25 seconds after the "Close" trigger so the animation can play before the panel
        /// is hidden and the menu shown.
        /// </summary>
        void DelayedCloseGameoverHud()
        {
            gameFlow.RunState = TTGameFlow.IngameState.InMenu;
            gameoverHud.SetActive(false);
            Debug.Log("menuHud.SetActive(true)");
            menuHud.SetActive(true);
        }

        /// <summary>
        /// Only raises a flag; the real work starts from Update through
        /// DelayedHandleReturnFromBackgroundRestartApp.
        /// </summary>
        public void HandleReturnFromBackgroundRestartApp()
        {
            pendingHandleReturnFromBackgroundRestartApp = true;
        }

        public void DelayedHandleReturnFromBackgroundRestartApp()
        {
            pendingHandleReturnFromBackgroundRestartApp = false;
            StartCoroutine(HandleReturnFromBackgroundRestartAppCoro());
        }

        /// <summary>
        /// restartAppIsActive is true for the whole body, which makes OnRunExit, OnRunLose,
        /// OnRunLoseAfterInterstitial and PauseGameMusicByPsdk skip their HUD and music work while
        /// a running game is exited and the scene is rebuilt. Everything runs before the single
        /// yield, so the flag is already false again when the coroutine first returns.
        /// </summary>
        public IEnumerator HandleReturnFromBackgroundRestartAppCoro()
        {
            Debug.Log("HandleReturnFromBackgroundRestartApp state=" + gameFlow.menuState);
            gameFlow.restartAppIsActive = true;
            startRunAfterInstertitial = false;
            // Stops the revive countdown so it cannot fire after the run has been exited.
            reviveCounter.StopCount();

            Debug.Log("HandleReturnFromBackgroundRestartApp splashResetHud activated");
            // The reset splash covers the screen until PrepareSceneAfterDataLoad, a few lines on,
            // hides it again.
            splashResetHud.SetActive(true);
            if ( gameFlow.State != TTGameFlow.GameState.NotRuning )
            {
                exitFromPause = false;
                gameFlow.ExitRun();
            }
            
            PrepareSceneAfterDataLoad();

            psdk.TellPsdkAppIsReady(networkCheck);
            gameFlow.menuState = TTGameFlow.MenuState.Main;
            gameFlow.restartAppIsActive = false;

            logo.ReactivateInMenu();
            menuParticlesAnimator.gameObject.SetActive(true);

            yield return null;
        }

        /// <summary>
        /// A new session during play or pause forces the pause state and shows the pause panel, so
        /// the run does not continue unattended.
        /// </summary>
        public void HandleReturnFromBackgroundNewSession()
        {
            Debug.Log("HandleReturnFromBackgroundNewSession state=" + gameFlow.menuState);
            if(gameFlow.State == TTGameFlow.GameState.Play || gameFlow.State == TTGameFlow.GameState.Pause)
            {
                gameFlow.ForcePauseStateAtNewSession();
                OnRunPause();
            }
            psdk.TellPsdkAppIsReady(networkCheck);
        }

        /// <summary>
        /// With rate-us due, the run end is handled at once by the interstitial callback with
        /// false, and the rate-us panel opens 0.3 seconds later. Otherwise the state becomes
        /// Interstitial and the run end waits for the pre-level interstitial result.
        /// </summary>
        public void HandlePopupOnRunEnd()
        {
            if(ShouldShowRateUs())
            {
                OnShowInterstitialAfterRunDone(false);
                Invoke("ShowRateUs", 0.3f);
            }
            else
            {
                Debug.Log("HandleInterstitialOnRunEnd state=" + gameFlow.menuState);
                gameFlow.menuState = TTGameFlow.MenuState.Interstitial;
                psdk.ShowInterstitialPreLevel().Then( result => OnShowInterstitialAfterRunDone(result));
            }
        }

        /// <summary>
        /// Music is paused first; OnRunExit or OnShowInterstitialAfterFailDone turn it back on.
        /// With the revive offer still unused the revive panel is shown; otherwise the run exits.
        /// </summary>
        public void HandleInterstitialOnFail()
        {
            Debug.Log("HandleInterstitialOnFail state=" + gameFlow.menuState);
            PauseGameMusicByPsdk(true);

            if(reviveNum == 1)
            {
                gameFlow.menuState = TTGameFlow.MenuState.Interstitial;
            
                OnRunLoseAfterInterstitial();
            }
            else
            {
                gameFlow.ExitRun();
            }
        }

        public void DebugButtonClicked()
        {
            Debug.Log("DebugButtonClicked state=" + gameFlow.menuState);
            PlaySound(SoundId.ui_button);
            inputListener.ButtonWasTapped();

            // Toggles the debug panel and saves or restores the menu state around it, so escape
            // and a second tap return to where the player was.
            debugDialog.SetActive(!debugDialog.activeSelf);
            if (debugDialog.activeSelf)
            {
                gameFlow.menuStateBeforeDebug = gameFlow.menuState;
                gameFlow.menuState = TTGameFlow.MenuState.Debug;
            }
            else
            {
                gameFlow.menuState = gameFlow.menuStateBeforeDebug;
            }
        }
        
        public void DebugResetAppButtonClicked()
        {
        }

        public void DebugActionButtonClicked(string action)
        {
            PlaySound(SoundId.ui_button);
            Debug.Log("DebugDebugActionButtonClicked : " + action);
            // "ResetGame" deletes all prefs but reads the sound and music settings first and
            // writes them back afterwards; the vibration setting is not carried over.
            if (action == "ResetGame")
            {
                bool sfxSetting = TTUserSettings.SfxOn;
                bool musicSetting = TTUserSettings.MusicOn;

                TTPlayerPrefs.DeleteAll();

                TTUserSettings.SfxOn = sfxSetting;
                TTUserSettings.MusicOn = musicSetting;
                statisticsManager.DebugResetGame();
                psdk.ClearTransactions();
                
            }
        }

        /// <summary>
        /// Shows a rewarded ad through AdManager. Only a finished view continues the run, straight
        /// away and with music back on; a failed, skipped or unknown result exits the run.
        /// </summary>
        public void WatchRVForContinueButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            
            AdManager.Instance.ShowRewardedAds((ShowResult result) =>    
            {
                switch (result)
                {
                    case ShowResult.Failed:
                        OnRVFail();
                        break;
                    case ShowResult.Skipped:
                        OnRVFail();
                        break;
                    case ShowResult.Finished:
                        inputListener.ButtonWasTapped();
                        reviveAnimator.SetTrigger("close");
                        gameFlow.ContinueRun();
                        PauseGameMusicByPsdk(false);
                        break;
                    default:
                        OnRVFail();
                        break;
                }
            });
        }

        /// <summary>
        /// rvReason is set before the ad is shown so OnRVSuccess accepts the completion. A false
        /// result does nothing and leaves the revive panel up; with no connection the no-internet
        /// panel is shown instead.
        /// </summary>
        public void WatchRVForContinueDelayed()
        {
            rvReason = RVReason.ContinueGame;
            if (CheckConnection(true))
            {
                psdk.LogEventRV("REVIVE");
                psdk.ShowRV().Done(result => { if (result) { OnRVSuccess(); } });
            }
        }

        /// <summary>
        /// A successful video does not resume at once: it counts the revive and waits in
        /// WaitForTapAfterRV until TapAfterRVHudClicked continues the run.
        /// </summary>
        public void OnRVSuccess()
        {
            if (!gameFlow.restartAppIsActive && rvReason == RVReason.ContinueGame)
            {
                psdk.LogEventRVComplete("REVIVE");
                ++gameFlow.usedRevives;
                tapAfterRVHud.SetActive(true);
                gameFlow.menuState = TTGameFlow.MenuState.WaitForTapAfterRV;
            }
        }

        public void TapAfterRVHudClicked()
        {
            if (gameFlow.menuState == TTGameFlow.MenuState.WaitForTapAfterRV)
            {
                tapAfterRVHud.SetActive(false);
                gameFlow.ContinueRun();
            }
        }

        public void OnRVFail()
        {
            gameFlow.ExitRun();
        }

        /// <summary>
        /// Connect leaves the buttons unchanged; OnSocialAuthenticate swaps them only when sign-in
        /// reports success.
        /// </summary>
        public void SocialConnectButtonClicked()
        {
            if (CheckConnection(true))
            {
                PlaySound(SoundId.ui_button);
                inputListener.ButtonWasTapped();

                Debug.Log("Social Connect clicked");
                psdk.RequestSocialConnect();
            }
        }

        public void SocialDisconnectButtonClicked()
        {
            if (CheckConnection(true))
            {
                PlaySound(SoundId.ui_button);
                inputListener.ButtonWasTapped();

                Debug.Log("Social Disconnect clicked");
                psdk.RequestSocialDisconnect();

                // Disconnect swaps the buttons right after the request, without waiting for a
                // sign-out event.
                socialDisconnectButton.SetActive(false);
                socialConnectButton.SetActive(true);
            }
        }

        public void OnSocialAuthenticate(bool result)
        {
            if (result == true)
            {
                socialConnectButton.SetActive(false);
                socialDisconnectButton.SetActive(true);
            }
        }

        public void OnSocialSignout()
        {
            socialDisconnectButton.SetActive(false);
            socialConnectButton.SetActive(true);
        }

        /// <summary>
        /// The leaderboard opens from the main menu or the game-over panel; achievements below open
        /// only from the main menu.
        /// </summary>
        public void LeaderboardButtonClicked()
        {
            if (IsMenuMain() || IsMenuGameOver())
            {
                if (CheckConnection(true))
                {
                    PlaySound(SoundId.ui_button);
                    inputListener.ButtonWasTapped();

                    Debug.Log("Leaderboard clicked");
                    psdk.RequestOpenLeaderboard();
                }
            }
        }

        public void AchivementsButtonClicked()
        {
            if (IsMenuMain())
            {
                if (CheckConnection(true))
                {
                    PlaySound(SoundId.ui_button);
                    inputListener.ButtonWasTapped();

                    Debug.Log("Achivements clicked");
                    psdk.RequestOpenAchivements();
                }
            }
        }

        /// <summary>
        /// Requires the main menu, a connection and the wrapper reporting more-apps ready; the
        /// MoreApps state blocks other menu actions until the request completes and MoreAppsEnded
        /// sets Main again.
        /// </summary>
        public void MoreAppsClicked()
        {
            Debug.Log("MoreAppsClicked");

            if (IsMenuMain() && CheckConnection(true) && psdk.IsMoreAppsReady())
            {
                PlaySound(SoundId.ui_button);
                inputListener.ButtonWasTapped();

                gameFlow.menuState = TTGameFlow.MenuState.MoreApps;
                psdk.RequestMoreApps().Done(a => MoreAppsEnded());
            }
        }

        public void MoreAppsEnded()
        {
            PSDKWrapper.NativeLog("MoreAppsEnded");
            gameFlow.menuState = TTGameFlow.MenuState.Main;
        }

        public void RateUsButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            inputListener.ButtonWasTapped();
            if (CheckConnection(true))
            {
                psdk.RequestRateUs(true);
            }
        }

        /// <summary>
        /// Allowed from Main, GameOver or a pause. The previous state is saved in
        /// menuStateBeforeSettings, and both menu cases become MenuSettings. During a pause
        /// menuState is left alone and settingHudIsOpen marks the open panel.
        /// </summary>
        public void OpenSettingsButtonClicked()
        {
            if (gameFlow.menuState == TTGameFlow.MenuState.Main || gameFlow.menuState == TTGameFlow.MenuState.GameOver || IsPaused())
            {
                settingHudIsOpen = true;

                if (dataHolder && dataHolder.psdkData)
                {
                    // The restore-purchases button is shown only on iOS and only until a restore
                    // or no-ads purchase has succeeded.
                    restorePurcahseButton.SetActive(dataHolder.psdkData.IsIOS && !TTUserSettings.PurchasesRestored);
                }

                inputListener.ButtonWasTapped();
                PlaySound(SoundId.ui_button);

                socialConnectButton.SetActive(psdk.ShouldShowSocialConnectButton());
                socialDisconnectButton.SetActive(psdk.ShouldShowSocialDisconnectButton());

                gameFlow.menuStateBeforeSettings = gameFlow.menuState;

                if (gameFlow.menuState == TTGameFlow.MenuState.Main)
                {
                    menuHud.SetActive(false);
                    gameFlow.menuState = TTGameFlow.MenuState.MenuSettings;
                }
                else if (gameFlow.menuState == TTGameFlow.MenuState.GameOver)
                {
                    gameFlow.menuState = TTGameFlow.MenuState.MenuSettings;
                }
                else if (IsPaused())
                {
                    pauseHud.SetActive(false);
                }

                settingsHud.SetActive(true);

                OnSettingsOpened();
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this accepts MenuSettings, or a pause with settings
        /// open. In a pause the panel swaps back at once. Otherwise the state becomes
        /// MenuSettingsChange, which escape ignores, and the panel hides after the 0.15 second
        /// animation.
        /// </summary>
        public void CloseSettingsButtonClicked()
        {
            if (gameFlow.menuState == TTGameFlow.MenuState.MenuSettings || IsPaused() && settingHudIsOpen) 
            {
                settingHudIsOpen = false;

                inputListener.ButtonWasTapped();
                PlaySound(SoundId.ui_button);

                if (IsPaused())
                {
                    settingsHud.SetActive(false);
                    pauseHud.SetActive(true);
                }
                else if (gameFlow.menuStateBeforeSettings == TTGameFlow.MenuState.Main)
                {
                    gameFlow.menuState = TTGameFlow.MenuState.MenuSettingsChange;
                    Debug.Log("menuHud.SetActive(true)");
                    menuHud.SetActive(true);
                    settingsAnimator.SetTrigger("Close");
                    Invoke("CloseSettingsHudAfterAnimation", 0.15f);
                }
                else
                {
                    gameFlow.menuState = TTGameFlow.MenuState.MenuSettingsChange;
                    Debug.Log("gameoverHud.SetActive(true)");
                    gameoverHud.SetActive(true);
                    settingsAnimator.SetTrigger("Close");
                    Invoke("CloseSettingsHudAfterAnimation", 0.15f);
                }
                OnSettingsClosed();
            }
        }

        /// <summary>
        /// Returns to the state saved when settings opened: Main or GameOver.
        /// </summary>
        private void CloseSettingsHudAfterAnimation()
        {
            settingsHud.SetActive(false);
            gameFlow.menuState = gameFlow.menuStateBeforeSettings;
        }

        public void MusicToggleChanged(bool shouldTurnOn)
        {
            inputListener.ButtonWasTapped();
            PlaySound(SoundId.ui_button);
            
            TTUserSettings.MusicOn = shouldTurnOn;
            Debug.Log("Music turned " + (shouldTurnOn == false ? "off" : "on"));

            if (shouldTurnOn == true)
            {
                audioManager.MusicTurnedOn();
            }
            else
            {
                audioManager.MusicTurnedOff();
                psdk.LogEventMuteMusic();
            }
            

            SetSettingToggles();
        }

        /// <summary>
        /// Turning sound off plays the click before SfxOn becomes false, and turning it on plays it
        /// after SfxOn becomes true, so the click is heard in both cases.
        /// </summary>
        public void SoundToggleChanged(bool shouldTurnOn)
        {
            inputListener.ButtonWasTapped();
            if(!shouldTurnOn)
            {
                PlaySound(SoundId.ui_button);
            }
            
            TTUserSettings.SfxOn = shouldTurnOn;

            if (shouldTurnOn == false)
            {
                psdk.LogEventMuteSound();
            }

            if (shouldTurnOn == true)
            {
                PlaySound(SoundId.ui_button);
            }
            Debug.Log("Sound turned " + (shouldTurnOn == false ? "off" : "on"));

            SetSettingToggles();
        }

        public void VibrateToggleChanged(bool shouldTurnOn)
        {
            inputListener.ButtonWasTapped();
            PlaySound(SoundId.ui_button);

            TTUserSettings.VibratesOn = shouldTurnOn;
            if (shouldTurnOn == false)
            {
                psdk.LogEventMuteVibration();
            }
            Debug.Log("Vibrate turned " + (shouldTurnOn == false ? "off" : "on"));

            SetSettingToggles();
        }
        
        /// <summary>
        /// Unpausing starts music again only if the player has music on. Nothing happens during the
        /// restart coroutine, which reinitialises the scene itself.
        /// </summary>
        private void PauseGameMusicByPsdk( bool isPaused )
        {
            Debug.Log("PauseGameMusicByPsdk isPaused=" + isPaused);
            if(!gameFlow.restartAppIsActive)
            {
                if(isPaused)
                {
                    audioManager.MusicTurnedOff();
                }
                else
                {
                    if( TTUserSettings.MusicOn )
                    {
                        audioManager.MusicTurnedOn();
                    }
                }
            }   
        }

        /// <summary>
        /// Called on each score update. The first time the score passes the previous best, for
        /// example 41 against a stored 40, it switches to the record colour and swaps the
        /// best-score text for the record icon. That stays until the next run because scoreRecord
        /// does not change mid-run.
        /// </summary>
        public void OnScoreUpdate()
        {
            int score = statisticsManager.GetStatValueInRun("Score");
            
            gameScoreText.text = score.ToString();

            if( score > scoreRecord)
            {
                recordReachedInRun = true;
                gameScoreText.color = bestScoreColor;
                gameBestScoreIcon.SetActive(true);
                gameBestScoreText.gameObject.SetActive(false);
            }
        }
        
        public static bool IsMenuMain()
        {
            return gameFlow.menuState == TTGameFlow.MenuState.Main;
        }

        public static bool IsMenuGameOver()
        {
            return gameFlow.menuState == TTGameFlow.MenuState.GameOver;
        }

        private TTGameFlow.MenuState menuStateAtTouchStart = TTGameFlow.MenuState.Main;

        public void PlayerTouchScreen(Vector3 pos)
        {
            menuStateAtTouchStart = gameFlow.menuState;
        }

        /// <summary>
        /// Maps the back key by game state: playing pauses, paused closes settings first and
        /// otherwise resumes, the lose dialog skips the revive. In menus it closes the current
        /// panel, and in Intro or Main it calls AdManager's Exit. States mid-transition or waiting
        /// for a tap are ignored.
        /// </summary>
        public void OnEscapePressed()
        {
            PSDKWrapper.NativeLog("Android back button state=" + gameFlow.State + " menuState=" + gameFlow.menuState);
            switch (gameFlow.State)
            {
                case TTGameFlow.GameState.StartPlay:
                case TTGameFlow.GameState.Play:
                case TTGameFlow.GameState.EndPlay:
                    PauseButtonClicked();
                    break;
                case TTGameFlow.GameState.Pause:
                    if (settingHudIsOpen)
                    {
                        CloseSettingsButtonClicked();
                        break;
                    }
                    ResumeButtonClicked();
                    break;
                case TTGameFlow.GameState.LoseDialog:
                    SkipReviveClicked();
                    break;
                case TTGameFlow.GameState.Menu:
                    switch (gameFlow.menuState)
                    {
                        case TTGameFlow.MenuState.Intro:
                        case TTGameFlow.MenuState.Main:
                            MonoSingleton<AdManager>.Instance.Exit();
                            break;
                        case TTGameFlow.MenuState.InRun:
                            break;
                        case TTGameFlow.MenuState.GameOver:
                            CloseGameoverHudButtonClicked();
                            break;
                        case TTGameFlow.MenuState.MenuSettings:
                            CloseSettingsButtonClicked();
                            break;
                        case TTGameFlow.MenuState.MenuSettingsChange:
                            break;
                        case TTGameFlow.MenuState.NoInternet:
                            NoInternetOkButtonClicked();
                            break;
                        case TTGameFlow.MenuState.Debug:
                            DebugButtonClicked();
                            break;
                        case TTGameFlow.MenuState.RestoreHud:
                            break;
                        case TTGameFlow.MenuState.WaitForTapAfterRV:
                            break;
                        case TTGameFlow.MenuState.HowToPlay:
                            CloseHowToPlayButtonClicked();
                            break;
                        case TTGameFlow.MenuState.RateUs:
                            CloseRateUsHud();
                            break;
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// With no connection and showNotice true it saves the current state, shows the no-internet
        /// panel and hides the main menu if it was showing. With showNotice false it only returns
        /// false.
        /// </summary>
        public bool CheckConnection(bool showNotice)
        {
            if (networkCheck.HasInternetConnection())
            {
                return true;
            }
            else if (showNotice)
            {
                if (gameFlow.menuState == TTGameFlow.MenuState.Main)
                {
                    menuHud.SetActive(false);
                }
                gameFlow.menuStateBeforeNoInternet = gameFlow.menuState;
                gameFlow.menuState = TTGameFlow.MenuState.NoInternet;
                noInternetHud.SetActive(true);
            }
            return false;
        }

        /// <summary>
        /// Restores the state saved by CheckConnection and shows the menu panel again if that state
        /// was Main.
        /// </summary>
        public void NoInternetOkButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            inputListener.ButtonWasTapped();
            noInternetHud.SetActive(false);
            if (gameFlow.menuStateBeforeNoInternet == TTGameFlow.MenuState.Main)
            {
                menuHud.SetActive(true);
            }
            gameFlow.menuState = gameFlow.menuStateBeforeNoInternet;
        }

        public void TermsOfUseButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            Application.OpenURL("https://games.example/terms_of_use_none_multiview.html");
        }

        public void PrivacyPolicyButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            Application.OpenURL("https://games.example/privacy_policy_none_multiview.html");
        }

        /// <summary>
        /// While a restore is already running it only reshows the panel, without a new request or
        /// state change. Without a connection the saved state is overwritten with MenuSettings, so
        /// the no-internet OK button returns to the settings state.
        /// </summary>
        public void RestoreButtonClicked()
        {
            PlaySound(SoundId.ui_button);
            if (psdk.IsRetoreInProgress())
            {
                restorePurchaseHud.SetActive(true);
                restorePurchaseText.text = "Connecting to store..";
            }
            else if (CheckConnection(true))
            {
                gameFlow.menuStateBeforeRestoreHud = gameFlow.menuState;
                gameFlow.menuState = TTGameFlow.MenuState.RestoreHud;
                restorePurchaseHud.SetActive(true);
                restorePurchaseText.text = "Connecting to store..";
                psdk.RequestRestorePurchases();
            }
            else
            {
                gameFlow.menuStateBeforeNoInternet = TTGameFlow.MenuState.MenuSettings;
            }
        }

        /// <summary>
        /// Already-owned items do nothing. The no-ads click is logged before the connection check,
        /// so it is logged even when the purchase cannot start.
        /// </summary>
        public void PurchaseButtonClicked(string itemId)
        {
            if (!psdk.IsPurchased(itemId))
            {
                PlaySound(SoundId.ui_button);
                if (itemId == "noads")
                {
                    psdk.LogNoAdsButtonClicked();
                }
                if (CheckConnection(true))
                {
                    psdk.PurchaseItem(itemId);
                }
            }
        }

        /// <summary>
        /// Purchase ids are mapped to item ids through psdkData. Only the "noads" item hides the
        /// banner and both purchase buttons and counts as restored.
        /// </summary>
        public void BillingPurchaseCompleted(string iapId)
        {
            if (dataHolder.psdkData.GetItemIdOfIapId(iapId) == "noads")
            {
                psdk.HideBanner();
                noAdsButton.SetActive(false);
                restorePurcahseButton.SetActive(false);
                TTUserSettings.PurchasesRestored = true;
            }
        }
        public void BillingPurchaseFailed(string iapmId)
        {
            Debug.Log("BillingPurchaseCompleted id=" + iapmId);
        }

        /// <summary>
        /// The restored flag takes the result directly, so the restore button stays visible only
        /// after a failed restore.
        /// </summary>
        public void BillingPurchaseRestored(bool result)
        {
            PSDKWrapper.NativeLog("Hud Manager::Billing Purchase Restored::" + result);
            if (result == true)
            {
                if (psdk.IsPurchased("noads"))
                {
                    psdk.HideBanner();
                    noAdsButton.SetActive(false);
                }
                restorePurchaseText.text = "Restore successful";
            }
            else
            {
                restorePurchaseText.text = "Restore failed";
            }
            TTUserSettings.PurchasesRestored = result;
            restorePurcahseButton.SetActive(!result);
        }

        public void CloseRestorePurchaseHudClicked()
        {
            gameFlow.menuState = gameFlow.menuStateBeforeRestoreHud;
            restorePurchaseHud.SetActive(false);
        }

        /// <summary>
        /// When billing becomes ready, the no-ads button is shown only if "noads" is not owned.
        /// </summary>
        public void OnBillingInit()
        {
            bool isPurchased = psdk.IsPurchased("noads");
            PSDKWrapper.NativeLog("OnBillingInit: noads isPurchased = " + isPurchased);
            noAdsButton.SetActive(!isPurchased);
        }

        enum RVReason
        {
            Undefined,
            ContinueGame,
        }
    }
}
