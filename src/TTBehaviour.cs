/*
 * Base class for scene components that share static references to game services and react to run
 * lifecycle events. The first Awake of any subclass instance looks those references up once, and
 * all instances then share them. Awake also adds the instance's OnRunEvent to the static listener
 * list of TTGameFlow, which forwards each event to an empty virtual hook that subclasses override.
 * OnDestroy removes that listener and drops every debug watch the instance added. The remaining
 * helpers wrap game state checks, statistics lookups, scoring and sound playback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace ObroVik
{
    public abstract class TTBehaviour : MonoBehaviour
    {
        protected static TTDebugManager debugManager;
        public static TTGameFlow gameFlow;
        public static DataHolder dataHolder;
        protected static TTAudioManager audioManager;
        protected static TTStatisticsManager statisticsManager;
        protected static GameSpeedManager gameSpeedManager;
        protected static PlatformController2 platformController;
        protected static ScriptableGeneralData data;
        /// <summary>
        /// Static, so the lookups in InitializeReferences run only on the first Awake across all
        /// subclass instances. No code shown here resets it.
        /// </summary>
        static bool initializedReferences = false;
        /// <summary>
        /// Starts as an empty lambda, so GiveScore can invoke it without a null check even when
        /// nothing has subscribed.
        /// </summary>
        public static event Action OnScoreUpdated = () => {};

        /// <summary>
        /// Maps each debug parameter name to its watcher, so OnDestroy can unregister it with the
        /// same Action. Watching the same name again overwrites the earlier entry.
        /// </summary>
        private Dictionary<string, Action> watches = new Dictionary<string, Action>();

        private void InitializeReferences()
        {
            // Needs objects named "GameServices" and the full MenuCanvas path to exist at first
            // Awake. Otherwise Find returns null and the next member access throws.
            GameObject gameServices = GameObject.Find("GameServices");

            dataHolder = Singleton<DataHolder>.Instance;
            gameFlow = gameServices.GetComponent<TTGameFlow>();
            audioManager = gameServices.GetComponent<TTAudioManager>();
            debugManager = GameObject.Find("MenuCanvas").transform
            .Find("MainScreen").transform.Find("MenuHud").Find("DebugPanel")
            .Find("ParamsScroll").Find("Viewport").Find("DebugContent").GetComponent<TTDebugManager>();
            statisticsManager = gameServices.GetComponent<TTStatisticsManager>();
            gameSpeedManager = gameServices.GetComponent<GameSpeedManager>();
            platformController = FindObjectOfType<PlatformController2>();
            // Depends on dataHolder having been assigned a few lines earlier, so this order of
            // assignments matters.
            data = dataHolder.generalData;

            initializedReferences = true;
        }
        
        public virtual void Awake()
        {
            if(!initializedReferences)
            {
                InitializeReferences();
            }
            // The listener list is static and outlives this object, which is why OnDestroy has to
            // remove the entry again.
            TTGameFlow.flowEventListeners.Add(OnRunEvent);
        }

        public virtual void OnDestroy()
        {
            TTGameFlow.flowEventListeners.Remove(OnRunEvent);

            foreach (string param in watches.Keys)
            {
                debugManager.RequestUnwatchParam(param, watches[param]);
            }
            watches.Clear();
        }

        /// <summary>
        /// Searches depth first and appends to the caller's list without clearing it. It never
        /// tests baseObject itself. For example, a tagged child A that has a tagged child B yields
        /// A, then B.
        /// </summary>
        protected void FindChildrenByTag(GameObject baseObject, string tag, List<GameObject> childrenList)
        {
            for (int i = 0; i < baseObject.transform.childCount; i++)
            {
                GameObject child = baseObject.transform.GetChild(i).gameObject;
                if(child.CompareTag(tag))
                {
                    childrenList.Add(child);
                }

                if(child.transform.childCount > 0)
                {
                    FindChildrenByTag(child, tag, childrenList);
                }
            }
        }

        /// <summary>
        /// Invoked by TTGameFlow.CallEvent and maps each event to its matching virtual hook.
        /// </summary>
        public void OnRunEvent(TTGameFlow.RunEvent runEvent)
        {
            switch (runEvent)
            {
                case TTGameFlow.RunEvent.Enter:
                    OnRunEnter();
                    break;
                case TTGameFlow.RunEvent.Start:
                    OnRunStart();
                    break;
                case TTGameFlow.RunEvent.Pause:
                    OnRunPause();
                    break;
                case TTGameFlow.RunEvent.Resume:
                    OnRunResume();
                    break;
                case TTGameFlow.RunEvent.End:
                    OnRunEnd();
                    break;
                case TTGameFlow.RunEvent.Lose:
                    OnRunLose();
                    break;
                case TTGameFlow.RunEvent.Continue:
                    OnRunContinue();
                    break;
                case TTGameFlow.RunEvent.Exit:
                    OnRunExit();
                    break;
            }
        }

        /// <summary>
        /// Empty defaults, so subclasses override only the events they care about.
        /// </summary>
        public virtual void OnRunEnter(){}
        public virtual void OnRunStart(){}
        public virtual void OnRunPause(){}
        public virtual void OnRunResume(){}
        public virtual void OnRunEnd(){}
        public virtual void OnRunLose(){}
        public virtual void OnRunContinue(){}
        public virtual void OnRunExit(){}

        protected void WatchParam(string name, Action watcher)
        {
            debugManager.RequestWatchParam(name, watcher);
            watches[name] = watcher;
        }

        protected bool IsPlayStart()
        {
            // Unity's bool conversion on gameFlow is false when it is null or destroyed, so these
            // checks return false instead of throwing.
            return gameFlow && gameFlow.State == TTGameFlow.GameState.StartPlay;
        }

        protected bool IsPlayEnd()
        {
            return gameFlow && gameFlow.State == TTGameFlow.GameState.EndPlay;
        }

        public bool IsPlaying()
        {
            return gameFlow && gameFlow.State == TTGameFlow.GameState.Play;
        }

        protected bool IsPlayingNormal()
        {
            return gameFlow && gameFlow.RunState == TTGameFlow.IngameState.Normal;
        }

        protected bool IsWinHud()
        {
            return gameFlow && gameFlow.RunState == TTGameFlow.IngameState.WinHud;
        }

        protected bool IsPaused()
        {
            return gameFlow && gameFlow.State == TTGameFlow.GameState.Pause;
        }

        /// <summary>
        /// Counts StartPlay, Play, Pause and EndPlay as inside a run. Menu and LoseDialog are
        /// outside it.
        /// </summary>
        protected bool IsInRunSession()
        {
            return IsPlaying() || IsPaused() || IsPlayStart() || IsPlayEnd();
        }

        protected bool IsInMenu()
        {
            return gameFlow && gameFlow.State == TTGameFlow.GameState.Menu;
        }

        protected int GetStatValueInRun(string statId)
        {
            return statisticsManager.GetStatValueInRun(statId);
        }

        protected int GetStatValueInRow(string statId)
        {
            return statisticsManager.GetStatValueInRow(statId);
        }

        protected int GetStatValueTotal(string statId)
        {
            return statisticsManager.GetStatValueTotal(statId);
        }

        protected int GetStatMaxInRun(string statId)
        {
            return statisticsManager.GetStatMaxInRun(statId);
        }

        protected int GetStatMaxInRow(string statId)
        {
            return statisticsManager.GetStatMaxInRow(statId);
        }

        /// <summary>
        /// Counts only while State is Play. During pause, the lose dialog or after the end, the
        /// score is discarded and OnScoreUpdated is not raised.
        /// </summary>
        protected void GiveScore(int value = 1)
        {
            if (IsPlaying())
            {
                value = (int) (value * 1f);
                statisticsManager.CountStat("Score", value);
                OnScoreUpdated();
            }
        }

        /// <summary>
        /// Both the string and the SoundId overload forward straight to the audio manager.
        /// </summary>
        protected void PlaySound(string soundId)
        {
            audioManager.DoPlaySFX(soundId);
        }

        protected void PlayMusic(string soundId, float volume = 1.0f)
        {
        }

        protected void PlaySound(SoundId soundId)
        {
            audioManager.DoPlaySFX(soundId);
        }

        protected void PlayMusic(SoundId soundId, float volume = 1.0f)
        {
        }

        protected void StopSound(SoundId soundId)
        {
            audioManager.DoStopSFX(soundId);
        }
    }
}
