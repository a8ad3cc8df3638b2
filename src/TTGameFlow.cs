/*
 * Holds the game's coarse GameState and its in-run IngameState, and broadcasts each RunEvent to a
 * static list of listeners, such as TTBehaviour instances. Each public run method sets both states
 * first and then notifies listeners, so handlers see the new state. EnterRun resets per-run
 * counters and calls StartRun right away, so listeners receive Enter and then Start. Revives are
 * allowed while usedRevives is below allowedRevives, and moving the app to the background while
 * playing pauses the run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ObroVik
{
    public class TTGameFlow : MonoBehaviour
    {
        public enum RunEvent
        {
            Enter,
            Start,
            Pause,
            Resume,
            End,
            Lose,
            Continue,
            Exit
        }

        public enum TutorialState
        {
            First,
            After,
            Repeat
        }

        protected static DataHolder dataHolder;



        private GameState state;
        private IngameState runState;
        private IngameState prevRunState;

        private TutorialState tutorialState= TutorialState.First;
        public MenuState menuState;
        public MenuState menuStateBeforeDebug = MenuState.Main;
        public MenuState menuStateBeforeSettings = MenuState.Main;
        public MenuState menuStateBeforeRestoreHud = MenuState.Main;
        public MenuState menuStateBeforeNoInternet;

        public MenuState menuStateBeforeRateUs = MenuState.MenuSettings;


        public enum GameState
        {
            Menu,
            /// <summary>
            /// Has the same value as Menu, so a comparison against either name matches the same
            /// state.
            /// </summary>
            NotRuning = Menu,
            StartPlay,
            Play,
            Pause,
            LoseDialog,
            EndPlay
        }

        public enum IngameState
        {
            InMenu,
            Normal,
            Tutorial,
            Paused,
            WinHud
        }

        public enum MenuState
        {
            Loading,
            Intro,
            Main,
            GameOver,
            InRun,
            ReviveCount,
            ReviveCountExit,
            MoreApps,
            Interstitial,
            MenuSettings,
            MenuSettingsChange,
            NoInternet,
            Debug,
            RestoreHud,
            WaitForTapAfterRV,
            HowToPlay,
            RateUs
        }

        public GameState State
        {
            get { return state; }
        }

        /// <summary>
        /// Only this setter records prevRunState. The run methods below write runState directly and
        /// leave prevRunState unchanged.
        /// </summary>
        public IngameState RunState
        {
            get { return runState; }
            set
            {
                prevRunState = runState;
                runState = value;
            }
        }

        public IngameState PrevRunState
        {
            get { return prevRunState; }
        }

        public TutorialState Tutorial_State
        {
            get { return tutorialState; }
            set { tutorialState = value; }
        }

        private bool extraLiveUsedInRun;
        public bool IsReviveAllowed
        {
            // For example, allowedRevives 1 and usedRevives 0 gives true. After one ContinueRun,
            // usedRevives is 1 and this gives false.
            get { return usedRevives < allowedRevives; }
        }

        public int allowedRevives;

        public int offeredRevives;
        public int usedRevives;

        public bool restartAppIsActive;

        public void ReturnToPrevRunState()
        {
            // Goes through the setter, so prevRunState becomes the state being left. Calling it
            // twice swaps back.
            RunState = prevRunState;

        }

        /// <summary>
        /// Changes state without notifying listeners.
        /// </summary>
        public void ForcePauseStateAtNewSession()
        {
            state = GameState.Pause;
        }

        /// <summary>
        /// Static and shared by every instance. TTBehaviour adds entries in Awake and removes them
        /// in OnDestroy.
        /// </summary>
        public static List<Action<RunEvent>> flowEventListeners = new List<Action<RunEvent>>();

        private void CallEvent(RunEvent eventType)
        {
            // Works on a copy, so a listener that adds or removes entries during dispatch, for
            // example by being destroyed, does not break the loop.
            List<Action<RunEvent>> toCall = new List<Action<RunEvent>>();

            foreach (Action<RunEvent> action in flowEventListeners)
            {
                toCall.Add(action);
            }
            foreach (Action<RunEvent> action in toCall)
            {
                action(eventType);
            }
            toCall.Clear();
        }

        private void Log(string log)
        {
            Debug.Log("Flow: " + log);
        }

        

        private void Start()
        {
            state = GameState.Menu;
            dataHolder = Singleton<DataHolder>.Instance;

            if (TTPlayerPrefs.GetBool("TutorialCompleted", false))
            {
                // Without the saved flag, tutorialState keeps its default of First.
                tutorialState = TutorialState.After;
            }
        }

        public int runMaxScoreLineIndex;
        public bool isScoreRecord;
        public bool isRunQuit;

        public void EnterRun()
        {
            Log("ENTER RUN");
            state = GameState.StartPlay;
            extraLiveUsedInRun = false;
            // The revive limit is read again from general data on every run.
            allowedRevives = dataHolder.generalData.allowedRevives;
            usedRevives = 0;
            offeredRevives = 0;
            isScoreRecord = false;
            runMaxScoreLineIndex = -1;
            isRunQuit = false;
            // Listeners see StartPlay during Enter. StartRun then switches the state to Play.
            CallEvent(RunEvent.Enter);
            StartRun();
        }

        public void StartRun()
        {
            runState = IngameState.Normal;
            state = GameState.Play;
            // Listeners handling Start still see Normal. Tutorial is set only after they return,
            // so IsPlayingNormal is true inside OnRunStart even during the tutorial.
            CallEvent(RunEvent.Start);

            if(Tutorial.IsActive)
            {
                runState = IngameState.Tutorial;
            }
            else
            {
                runState = IngameState.Normal;
            }            
        }

        public void EndRun()
        {
            state = GameState.EndPlay;
            runState = IngameState.Paused;
            CallEvent(RunEvent.End);
        }

        public void ExitRun()
        {
            state = GameState.Menu;
            runState = IngameState.InMenu;
            CallEvent(RunEvent.Exit);
        }

        public void PauseRun()
        {
            // Acts only from Play, so repeated calls or calls from the menu send no extra Pause
            // event.
            if (state == GameState.Play)
            {
                state = GameState.Pause;
                runState = IngameState.Paused;
                CallEvent(RunEvent.Pause);
            }
        }

        public void ResumeRun()
        {
            state = GameState.Play;
            // Always resumes to Normal, even if the run was in Tutorial before pausing.
            runState = IngameState.Normal;
            CallEvent(RunEvent.Resume);
        }

        public void LoseRun(bool winOverride = false)
        {
            state = GameState.LoseDialog;
            runState = IngameState.Paused;
            CallEvent(RunEvent.Lose);
        }

        public void ContinueRun()
        {
            // Incremented before notifying, so listeners already see the new count and the updated
            // IsReviveAllowed.
            usedRevives++;

            state = GameState.Play;
            runState = IngameState.Normal;
            CallEvent(RunEvent.Continue);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Only pauses. Returning to the foreground does not resume the run here.
            if(pauseStatus && state == GameState.Play)
            {
                PauseRun();
            }
        }
    }
}
