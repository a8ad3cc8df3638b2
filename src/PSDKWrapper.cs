/*
 * Puts the PSDK ad, analytics, billing, social and share services behind one Unity singleton, so
 * game code calls plain methods and subscribes to static C# events. Awake subscribes to the PSDK
 * event system and to scene loading, and InitializePSDKCore must then run so that psdkMgr exists
 * before OnPsdkReady fetches every service and sets the static isPsdkReady gate. Interstitial
 * locations and RV ads return promises kept in single fields; the PSDK closed, failed and
 * RV-result callbacks resolve them later, so only the newest request of each kind can be resolved.
 * Resume and scene-load callbacks together decide when the PSDK is told the app is ready, and when
 * a sessionStart location is shown. Most analytics events carry a play-time bucket that is
 * persisted across launches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using RSG;
using TabTale;
using TabTale.Plugins.PSDK;
using Debug = UnityEngine.Debug;

namespace ObroVik
{
	/// <summary>
	/// Awake and OnDestroy below override the Singleton base and call through to it, so the base
	/// class still does its own setup and teardown.
	/// </summary>
	public class PSDKWrapper : Singleton<PSDKWrapper>
	{
		/// <summary>
		/// Play time in whole seconds, summed across launches through PlayerPrefs; counting stops
		/// once it reaches gameTimeMaxSeconds.
		/// </summary>
		private int gameTimeSeconds;
		private int gameTimeMaxSeconds;
		/// <summary>
		/// Serves as the coroutine's loop condition and as a switch: once false, nothing counts
		/// again for the rest of this run.
		/// </summary>
		private bool countGameTime = true;
        private int gameTimeMaxMinutes = 300;

        private IPsdkAnalytics analyticsService;
		private PSDKMgr psdkMgr;
		private IPsdkBanners bannerService;
		private IPsdkRewardedAds rewardedAdsService;
		private IPsdkBilling billingService;
		private IPsdkSocial socialService;
		private IPsdkLocationManagerService locationService;
        private IPsdkShare shareService;
		private IPsdkRateUs rateUsService;
		/// <summary>
		/// Static because the static LoadObjFromPSDK fills and reuses it; OnPsdkReady sets it back
		/// to null, so the next load fetches the service again.
		/// </summary>
		private static IPsdkGameLevelData remoteGldService = null;
		public IPsdkCrashTool crashTools;
		
		/// <summary>
		/// Each ShowLocation and ShowRV call replaces its field, and the PSDK callbacks resolve
		/// only the current promise, and only while it is still Pending.
		/// </summary>
		private Promise<bool> _showLocationPromise;
		private Promise<bool> _showRVPromise;

		private DataHolder dataHolder;
        /// <summary>
        /// Persisted so the leaderboard only ever receives a score strictly higher than the last
        /// one sent, even across launches.
        /// </summary>
        private int lastReportedLeaderboardScore;

		/// <summary>
		/// TellPsdkAppIsReady fills this only while it is null. RequestReportAchivement calls it
		/// without a null check, so it has to be set before achievements are reported.
		/// </summary>
		public NetworkCheck networkCheck = null;

		/// <summary>
		/// Set only by OnPsdkReady. IsLocationReady, ShowLocation, IsRVReady and
		/// IsInterstitialVisible all return a negative answer until it is true.
		/// </summary>
		private static bool isPsdkReady = false;

        /// <summary>
        /// Looks up the singleton on every access rather than caching it, so AddListeners and
        /// RemoveListeners always reach the current instance.
        /// </summary>
        public PsdkEventSystem psdkEvents => PsdkSingleton<PsdkEventSystem>.Instance;
		/// <summary>
		/// Every static event starts with an empty delegate, so raising it needs no null check even
		/// when no subscriber is attached.
		/// </summary>
		public static event Action PSDKReadyEvent = delegate { };
		public static event Action<bool> PauseGameMusicEvent = delegate { };
		public static event Action<bool> RVClosedEvent = delegate { };
		public static event Action ReturnFromBackgroundNewSession = delegate { };
		public static event Action ReturnFromBackgroundRestartApp = delegate { };
		public static event Action<string> BillingPurchaseCompleted = delegate { };
		public static event Action<string> BillingPurchaseFailed = delegate { };
		public static event Action<bool> NotifyOnBillingPurchaseRestored = delegate { };
		public static event Action OnBillingInit = delegate { };
		public static event Action<bool> onSocialAuthenticate = delegate { };
		public static event Action onSocialSignOut = delegate { };

		/// <summary>
		/// Reports true only after LoadObjFromPSDK has obtained the service, and only until the
		/// next OnPsdkReady clears it.
		/// </summary>
		public static bool IsRemoteGldReady()
		{
			return remoteGldService != null;
		}

		/// <summary>
		/// In-memory guard for the one-time restore in OnPsdkReady; once false, the stored flag is
		/// no longer read during this run.
		/// </summary>
		bool needAutoRestorePurcahse = true;
		/// <summary>
		/// Listeners are added before anything else, so a ready or resume callback from the PSDK is
		/// not lost while the rest of setup runs.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			AddListeners();

			dataHolder = Singleton<DataHolder>.Instance;
			lastReportedLeaderboardScore = TTPlayerPrefs.GetInt("LastReportedLeaderboardScore", 0);

			if (countGameTime)
            {
				// 300 minutes × 60 = 18000 seconds.
				gameTimeMaxSeconds = 60 * gameTimeMaxMinutes;
				gameTimeSeconds = PlayerPrefs.GetInt("CountGameTimeSeconds", 0);
                // A saved total already at or above the cap disables counting, so GetGameTimeText
                // keeps reporting the capped bucket.
                if (gameTimeSeconds < gameTimeMaxSeconds)
                {
                    StartCoroutine(CountGameTimeCoro());
                }
                else
                {
                    countGameTime = false;
                }
            }
		}

		/// <summary>
		/// Adds one second per tick and saves it immediately, so a crash loses at most about a
		/// second. The total reaches exactly 18000 and stops there, which gives "300" minutes,
		/// shown as "300+".
		/// </summary>
		IEnumerator CountGameTimeCoro()
        {
			while (countGameTime)
            {
				yield return new WaitForSeconds(1f);
				gameTimeSeconds++;
				PlayerPrefs.SetInt("CountGameTimeSeconds", gameTimeSeconds);
				if (gameTimeSeconds >= gameTimeMaxSeconds)
                {
					countGameTime = false;
                }
            }
		}

		/// <summary>
		/// onBillingPurchaseRestored gets two handlers; PsdkEvents_BillingPurchaseRestored is the
		/// one that raises NotifyOnBillingPurchaseRestored.
		/// </summary>
		private void AddListeners()
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
			psdkEvents.onPsdkReady += OnPsdkReady;
			psdkEvents.onResumeEvent += OnPsdkResumed;
			psdkEvents.onLocationLoadedEvent += PsdkEvents_onLocationLoadedEvent;
			psdkEvents.onClosedEvent += PsdkEvents_onClosedEvent;
			psdkEvents.onShownEvent += (string location, long attr) =>
			{
				Debug.Log("On Location Shown: " + location);
			};
			psdkEvents.onShownFailedEvent += PsdkEvents_onLocationFailedEvent;
			psdkEvents.pauseGameMusicEvent += PsdkEvents_pauseGameMusicEvent;
			psdkEvents.onRewardedAdDidClosedWithResultEvent += PsdkEvents_onRewardedAdDidClosedWithResultEvent;
			psdkEvents.onBillingPurchased += PsdkEvents_BillingPurchaseComplete;
			psdkEvents.onBillingPurchaseRestored += PsdkEvents_BillingPurchaseRestored;
			psdkEvents.onBillingPurchaseRestored += PsdkEvents_NotifyOnBillingPurchaseRestored;
			psdkEvents.onBillingInit += PsdkEvents_BillingInit;
			psdkEvents.onSocialAuthenticate += PsdkEvents_OnSocialAuthenticate;
			psdkEvents.onSocialSignOut += PsdkEvents_OnSocialSignOut;

		}

		private void PsdkEvents_onRewardedAdDidClosedWithResultEvent(bool rvResult)
		{
			HandleRvResult(rvResult);
		}

		/// <summary>
		/// Mirrors AddListeners. It returns early when the event system can no longer be resolved,
		/// for example during shutdown.
		/// </summary>
		private void RemoveListeners()
		{
			if (psdkEvents == null)
				return;

			SceneManager.sceneLoaded -= OnSceneLoaded;
			psdkEvents.onPsdkReady -= OnPsdkReady;
			psdkEvents.onResumeEvent -= OnPsdkResumed;
			psdkEvents.onLocationLoadedEvent -= PsdkEvents_onLocationLoadedEvent;
			psdkEvents.onClosedEvent -= PsdkEvents_onClosedEvent;
			psdkEvents.onShownFailedEvent -= PsdkEvents_onLocationFailedEvent;
			psdkEvents.pauseGameMusicEvent -= PsdkEvents_pauseGameMusicEvent;
			psdkEvents.onRewardedAdDidClosedWithResultEvent -= PsdkEvents_onRewardedAdDidClosedWithResultEvent;
			psdkEvents.onBillingPurchaseRestored -= PsdkEvents_BillingPurchaseRestored;
			psdkEvents.onBillingPurchased -= PsdkEvents_BillingPurchaseComplete;
			psdkEvents.onBillingPurchaseRestored -= PsdkEvents_NotifyOnBillingPurchaseRestored;
			psdkEvents.onBillingInit -= PsdkEvents_BillingInit;
			psdkEvents.onSocialAuthenticate -= PsdkEvents_OnSocialAuthenticate;
			psdkEvents.onSocialSignOut -= PsdkEvents_OnSocialSignOut;
		}

		/// <summary>
		/// Unsubscribes before base teardown, so no PSDK or scene callback reaches a destroyed
		/// wrapper.
		/// </summary>
		protected override void OnDestroy()
		{
			RemoveListeners();
			base.OnDestroy();
		}

		/// <summary>
		/// Must run before the PSDK ready and resume callbacks arrive: OnPsdkReady, ShowBanner and
		/// TellPsdkAppIsReady all go through the psdkMgr field that this sets.
		/// </summary>
		public void InitializePSDKCore()
		{
			PsdkUtils.NativeLog("PSDKWrapper InitializePSDKCore");
			psdkMgr = PSDKMgr.Instance;
			psdkMgr.Setup();
			PsdkUtils.NativeLog("PsdkWrapper InitializePSDKCore complete");
		}

		/// <summary>
		/// Sets the ready gate first, then caches every service reference that the public methods
		/// check for null, then does login, billing, banner and the session start.
		/// </summary>
		private void OnPsdkReady()
		{
			isPsdkReady = true;
			PsdkUtils.NativeLog("PSDKWrapper OnPsdkReady");

			analyticsService = PSDKMgr.Instance.GetAnalyticsService();
			bannerService = psdkMgr.GetBannersService();	
			locationService = psdkMgr.GetLocationManagerService();
			rewardedAdsService = psdkMgr.GetRewardedAdsService();
			shareService = psdkMgr.GetShare();
			rateUsService = psdkMgr.GetRateUs();
			socialService = psdkMgr.GetSocial();
			billingService = psdkMgr.GetBilling();
			// Cleared rather than fetched, so LoadObjFromPSDK fetches the GLD service the next
			// time it needs it.
			remoteGldService = null;
			crashTools = psdkMgr.GetCrashMonitoringToolService();

			if (socialService != null)
			{
				PsdkUtils.NativeLog("PsdkWrapper Social Service about to login");
				socialService.Init();
				PsdkUtils.NativeLog("PsdkWrapper Social Service after login");
			}
			else
			{
				PsdkUtils.NativeLog("PsdkWrapper Social Service is null => no login");
			}

			if (billingService != null)
			{
				PsdkUtils.NativeLog("PSDK Wrapper::Initializing Billing");
				billingService.InitBilling();

				// Automatic restore runs only where psdkData.IsGP is true.
				if (dataHolder.psdkData.IsGP)
                {
					if (needAutoRestorePurcahse)
                    {
						// The stored flag defaults to true, so the very first ready callback on an
						// install restores purchases. Both copies are then cleared, which makes it
						// a one-time attempt per install.
						needAutoRestorePurcahse = TTPlayerPrefs.GetBool("NeedAutoRestorePurcahse", true);
                    }
					if (needAutoRestorePurcahse)
                    {
						Debug.Log("GP - auto attempt to restore purchases on first run");
						needAutoRestorePurcahse = false;
						TTPlayerPrefs.SetBool("NeedAutoRestorePurcahse", false);
						RequestRestorePurchases();
					}
				}
			}

			// The banner is shown at every ready callback; ShowBanner only logs whether it worked.
			ShowBanner();

			// Raised after every service field is assigned, so subscribers can call the wrapper's
			// methods right away.
			PSDKReadyEvent();

            // Only a NEW_SESSION or RESTART_APP resume sets this, so a plain ready without such a
            // resume shows no session-start ad.
            if (sessionStartRequiredAfterResume)
            {
				sessionStartRequiredAfterResume = false;
				sessionStartEventPending = false;

                // ShowLocation would replace _showLocationPromise. Starting a session start while
                // another show is Pending would leave that caller's promise unresolved forever, so
                // this case is skipped.
                if (_showLocationPromise == null || _showLocationPromise.CurState != PromiseState.Pending)
                {
                    if (IsLocationReady(PSDKLocation.sessionStart))
                    {
						ShowLocation(PSDKLocation.sessionStart);
                    }
                    else
                    {
						Debug.Log("PSDKWrapper OnPsdkReady set sessionStartEventPending=true");
						// Deferred: AttemptSessionStartOnLoad shows it when the PSDK later reports
						// that the sessionStart location has loaded.
						sessionStartEventPending = true;
                    }
                }
                else
                {
					Debug.Log("PSDKWRapper OnPsdkReady - Prevented show session start because  _showLocationPromise.CurState == Pending");
				}
					
            }
        }

        /// <summary>
        /// AppIsReady is sent only once both a resume and a scene load have been seen; see
        /// TellPsdkAppIsReady.
        /// </summary>
        bool appIsReadyFlag_psdkResumed = false;
		bool appIsReadyFlag_sceneLoaded = false;
		bool firstPsdkResumed = true;
		bool sessionStartRequiredAfterResume = false;
		bool sessionStartEventPending = false;
		
		/// <summary>
		/// The resume flag is set before the switch, so even a NEW_SESSION resume, which does not
		/// call TellPsdkAppIsReady itself, is counted when the next scene load arrives.
		/// </summary>
		public void OnPsdkResumed(AppLifeCycleResumeState resumeState)
		{
			NativeLog("PSDKWrapper OnPsdkResumed state=" + resumeState.ToString());

			appIsReadyFlag_psdkResumed = true;

			switch (resumeState)
			{
				case AppLifeCycleResumeState.ALCRS_NEW_SESSION:
				{
					NativeLog("OnPsdkResumed.NewSession");
					sessionStartRequiredAfterResume = true;
					// The first resume is the app's own launch and raises no
					// return-from-background event; later new sessions do raise one.
					if (firstPsdkResumed)
					{
						firstPsdkResumed = false;
					}
					else
					{
						ReturnFromBackgroundNewSession();
					}
					break;
				}
				case AppLifeCycleResumeState.ALCRS_RESTART_APP:
				{
					NativeLog("OnPsdkResumed.AppRestart");
					sessionStartRequiredAfterResume = true;
					if (firstPsdkResumed)
					{
						firstPsdkResumed = false;
						// On the first restart the scene may already be loaded, so readiness is
						// checked here instead of waiting for another scene load.
						TellPsdkAppIsReady();
					}
					else
					{
						// firstPsdkResumed is already false here: a later restart raises
						// ReturnFromBackgroundRestartApp.
						sessionStartRequiredAfterResume = true;
						if (firstPsdkResumed)
						{
							firstPsdkResumed = false;
						}
						else
						{
							ReturnFromBackgroundRestartApp();
						}
					}
					break;
				}
				default:
					{
						NativeLog("OnPsdkResumed." + resumeState.ToString());
						// Any other resume state checks readiness straight away. After the first
						// scene load the scene flag stays true, so AppIsReady fires at once.
						TellPsdkAppIsReady();
						break;
					}
			}
		}

		/// <summary>
		/// Runs for every scene load, including additive loads, and marks the scene half of the
		/// readiness handshake.
		/// </summary>
		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
            NativeLog("PsdkWrapper OnSceneLoaded");
			appIsReadyFlag_sceneLoaded = true;
			TellPsdkAppIsReady();
		}

		/// <summary>
		/// Example: resume first, so the resume flag is true and the scene flag false, and nothing
		/// happens. Then a scene loads, both flags are true, AppIsReady is sent, and the resume
		/// flag is cleared.
		/// </summary>
		public void TellPsdkAppIsReady(NetworkCheck newNetworkCheck = null)
		{
			NativeLog("PsdkWrapper TellPsdkAppIsReady appIsReadyFlag_psdkResumed=" + appIsReadyFlag_psdkResumed.ToString() + " appIsReadyFlag_sceneLoaded=" + appIsReadyFlag_sceneLoaded.ToString());
			if (appIsReadyFlag_psdkResumed && appIsReadyFlag_sceneLoaded)
            {
				psdkMgr.AppIsReady();
				// Only the resume flag is cleared, so each further AppIsReady needs a fresh resume
				// while the scene flag stays set.
				appIsReadyFlag_psdkResumed = false;
			}
			// The first non-null check passed in is kept; later arguments are ignored.
			if (networkCheck == null) networkCheck = newNetworkCheck;
		}

		/// <summary>
		/// Does nothing until OnPsdkReady has fetched the crash tools service.
		/// </summary>
		public void AddBreadCrumb(string breadCrumb)
        {
			if (crashTools != null)
            {
				crashTools.AddBreadCrumb(breadCrumb);
            }
		}

		public static void NativeLog(string msg)
		{
			PsdkUtils.NativeLog(msg);
		}

		#region location
		/// <summary>
		/// Member names are sent to the PSDK as location ids through ToString(), so renaming a
		/// member changes the id the PSDK receives and breaks matching such as
		/// AttemptSessionStartOnLoad's comparison.
		/// </summary>
		public enum PSDKLocation
		{
			sceneTransitions = 0,
			sessionStart,
			moreApps,
			moreAppsInThisSeries,
			backToMainMenu,
			replayLevel,
			preLevel,
			postLevel,
			fail,

		}

		/// <summary>
		/// Brings the banner back and resolves the current show promise with false. The location
		/// argument is not checked, so any failed location resolves whichever promise is pending.
		/// </summary>
		private void PsdkEvents_onLocationFailedEvent(string location, long attr)
		{
			ShowBanner();
			if (_showLocationPromise == null)
			{
				NativeLog("PsdkEvents_onLocationFailedEvent _showLocationPromise=null");
            }
            else
            {
				NativeLog("PsdkEvents_onLocationFailedEvent _showLocationPromise.CurState=" + _showLocationPromise.CurState);
			}

			if (_showLocationPromise != null && _showLocationPromise.CurState == PromiseState.Pending) _showLocationPromise.Resolve(false);
		}

		private void PsdkEvents_onLocationLoadedEvent(string location, long attributes)
        {
			Debug.Log("PSDKWrapper onLocationLoadedEvent=" + location + " sessionStartEventPending=" + sessionStartEventPending.ToString());
			AttemptSessionStartOnLoad(location);
        }

		/// <summary>
		/// Shows the deferred session start only if the game flow is in Menu, a session start was
		/// deferred, and the loaded location is "sessionStart". The pending flag is cleared first
		/// so the ad is shown only once.
		/// </summary>
		private void AttemptSessionStartOnLoad(string location)
        {
            if (TTBehaviour.gameFlow.State == TTGameFlow.GameState.Menu)
            {
                if (sessionStartEventPending)
                {
                    string sessionLocationId = PSDKLocation.sessionStart.ToString();
                    if (location == sessionLocationId)
                    {                      
                        sessionStartEventPending = false;
						ShowLocation(PSDKLocation.sessionStart);
                    }
                }
            }
        }

		/// <summary>
		/// Any closed location resolves the current pending show promise with true; the location
		/// argument is not compared.
		/// </summary>
		private void PsdkEvents_onClosedEvent(string location, long attributes)
		{
			if (_showLocationPromise == null)
            {
				Debug.Log("PsdkEvents_onClosedEvent _showLocationPromise=null");
            }
            else
            {
				Debug.Log("PsdkEvents_onClosedEvent _showLocationPromise.CurState=" + _showLocationPromise.CurState);
			}

			if (_showLocationPromise != null && _showLocationPromise.CurState == PromiseState.Pending) _showLocationPromise.Resolve(true);
        }

		private void PsdkEvents_pauseGameMusicEvent(bool pause)
        {
			PauseGameMusicEvent(pause);
        }

		/// <summary>
		/// Reports the location to the PSDK as a side effect on every call, even when the caller
		/// only wants readiness.
		/// </summary>
		private bool IsLocationReady(PSDKLocation location)
		{
			if (isPsdkReady == false) return false;
			if (locationService == null)
				return false;

            string locationId = location.ToString();
            locationService.ReportLocation(locationId);
            return locationService.IsLocationReady(locationId);
		}

		public bool IsInterstitialVisible() {
            if (isPsdkReady == false) return false;
            if (locationService == null)
                return false;
            return locationService.IsViewVisible();
        }

		/// <summary>
		/// Returns a promise that is already resolved to false when the PSDK is not ready, there is
		/// no location service, the location is not ready, or Show returns 0. Otherwise it stays
		/// Pending until onClosedEvent resolves it true or onShownFailedEvent resolves it false.
		/// </summary>
		private IPromise<bool> ShowLocation(PSDKLocation location, bool showLoader = false)
		{
			NativeLog("PSDKWrapper ShowLocation " + location.ToString());

			_showLocationPromise = new Promise<bool>();
			if (!isPsdkReady)
			{
				NativeLog("PSDKWrapper ShowLocation !IsPSDKReady");
				_showLocationPromise.Resolve(false);
				return _showLocationPromise;
			}
			if (locationService == null)
			{
				NativeLog("PSDKWrapper ShowLocation locationService is null");
				_showLocationPromise.Resolve(false);
				return _showLocationPromise;
			}

            string locationId = location.ToString();
			NativeLog("PsdkLocationManagerProvider.Show for location " + locationId);
			if (!IsLocationReady(location))
			{
				NativeLog("PSDKWrapper ShowLocation !IsLocationReady");
				_showLocationPromise.Resolve(false);
			}
			else
			{
				NativeLog("PsdkLocationManagerProvider : attempting to show " + locationId);
				locationService.ReportLocation(locationId);
				AddBreadCrumb("PSDK.LocationManager.ShowLocation: " + locationId);
				// A zero return is treated as no ad source; any other value leaves the promise
				// pending for the PSDK callbacks.
				if (locationService.Show(locationId) == 0)
				{
					NativeLog("PsdkLocationManagerProvider - no source for location:" + locationId);
					_showLocationPromise.Resolve(false);
				}
			}
			return _showLocationPromise;
		}

		#region location wrapper methods
		/// <summary>
		/// These wrappers differ only in the location they pass; each returns ShowLocation's
		/// promise unchanged.
		/// </summary>
		public IPromise<bool> ShowInterstitialMoreApps()
		{
			return ShowLocation(PSDKLocation.moreApps);
		}

		public IPromise<bool> ShowInterstitialMoreAppsInThisSeries()
		{
			return ShowLocation(PSDKLocation.moreAppsInThisSeries);
		}

		public IPromise<bool> ShowInterstitialBackToMenu()
		{
			return ShowLocation(PSDKLocation.backToMainMenu);
		}

		public IPromise<bool> ShowInterstitialSceneTransition()
		{
			return ShowLocation(PSDKLocation.sceneTransitions);
		}

		public IPromise<bool> ShowInterstitialReplayLevel()
		{
			return ShowLocation(PSDKLocation.replayLevel);
		}

		public IPromise<bool> ShowInterstitialPreLevel()
		{
			return ShowLocation(PSDKLocation.preLevel);
		}

		public IPromise<bool> ShowInterstitialPostLevel()
		{
			return ShowLocation(PSDKLocation.postLevel);
		}

		public IPromise<bool> ShowInterstitialFail()
		{
			return ShowLocation(PSDKLocation.fail);
		}
		#endregion
		#endregion location

		#region Analytics
		private void CollectAnalytics()
		{
			Debug.Log("PSDK Core Initalizer.CollectAnalytics");
		}

		/// <summary>
		/// Integer division floors to whole minutes, for example 125 s becomes "2". The capped
		/// total of 18000 s becomes 300 and is labelled "300+".
		/// </summary>
		private string GetGameTimeText()
        {
            string minutesText = (gameTimeSeconds / 60).ToString();
            if (minutesText == "300")
            {
				minutesText = "300+";
            }
			return minutesText;
		}

		public void LogEventRVImpression(string rvType)
		{
			// Each RV helper sends nothing when analytics is not ready; the three differ only in
			// event name.
			if (analyticsService != null) analyticsService.LogEvent("RV_impression", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() },
				{ "type", rvType }
			});
		}

		public void LogEventRV(string rvType)
		{
			if (analyticsService != null) analyticsService.LogEvent("RV", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() },
				{ "type", rvType }
			});
		}

		public void LogEventRVComplete(string rvType)
		{
			if (analyticsService != null) analyticsService.LogEvent("RV_complete", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() },
				{ "type", rvType }
			});
		}

		/// <summary>
		/// Opens "run" with the trailing true flag; LogEventRun_Complete closes it through
		/// EndLogEvent under the same name, so the two strings must stay identical.
		/// </summary>
		public void LogEventRun() {
			if (analyticsService != null) analyticsService.LogEvent("run", new Dictionary<string, string>(), true);
        }

		public void LogEventRun_Complete(string levelId, int score, int coins, bool reviveUsed, string failReason)
        {
            if (analyticsService == null)
                return;

            // Only game_time goes into the closing event.
            analyticsService.EndLogEvent("run", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() },
			});
		}

		/// <summary>
		/// Chooses "run_quit" or "run_failed" and reduces raw numbers to coarse string buckets, so
		/// the values analytics receives stay few.
		/// </summary>
		public void LogEventPlayed(bool isQuit, int bounces, int perfectBouncePercent, int score, bool isScoreRecord, int highestScoreLineIndex, bool isScoreLineRecord, bool reviveOffered, bool reviveUsed)
		{
			if (analyticsService != null)
            {
				string evName = isQuit ? "run_quit" : "run_failed";
				// Bounce counts of 300 or more collapse into "300+".
				string sBounces = (bounces < 300) ? bounces.ToString() : "300+";
				
				// A used revive wins over offered, so reviveUsed=true with reviveOffered=false
				// still reports "offered_yes_clicked_yes". These exact strings are the values
				// analytics receives.
				string reviveStatus = "offered_no"; // default
                if (reviveUsed) {
					reviveStatus = "offered_yes_clicked_yes";
                } else if (reviveOffered) {
					reviveStatus = "offered_yes_clciked_no";
				}

				string bestLinePassedInRun = isScoreLineRecord ? highestScoreLineIndex.ToString() : "no_new_record";
				string scoreReached = string.Empty;
				// Scores are floored to a step that grows with size: 7→"7", 57→"50", 1234→"1200",
				// 54321→"54000", and anything above 100000→"100001+". 100000 itself gives
				// "100000".
				if (score <= 10)
                {
					scoreReached = score.ToString();
				} else if (score <= 100)
                {
					scoreReached = ((score - score % 10)).ToString();
				} else if (score <= 10000)
                {
					scoreReached = ((score - score % 100)).ToString();
				} else if (score > 100000)
                {
					scoreReached = "100001+";
                } else
                {
					scoreReached = ((score - score % 1000)).ToString();
				}
				// A new record is reported with the same bucket as score, not the raw score.
				string newScoreRecord = isScoreRecord ? scoreReached : "no_new_record";

				analyticsService.LogEvent(evName, new Dictionary<string, string>()
				{
					// Compund event below:
					{ "game_time", GetGameTimeText() },
					{ "num_of_bounces", sBounces },
					{ "perfect_bounce_area_land_percent", perfectBouncePercent.ToString() },
					{ "score", scoreReached },
					{ "new_score_record", newScoreRecord },
					{ "highest_score_line_reached", highestScoreLineIndex.ToString() },
					{ "new_score_line_record", bestLinePassedInRun },
					{ "revive_status", reviveStatus }
				});
			}
		}

		public void LogEventAdShow()
		{
			if (analyticsService != null) analyticsService.LogEvent("ad_show", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}

		public void LogNoAdsButtonClicked()
		{
			if (analyticsService != null) analyticsService.LogEvent("no_ads_button_clicked", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}

		public void LogEventMuteMusic()
		{
			if (analyticsService != null) analyticsService.LogEvent("mute_music", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}

		public void LogEventMuteSound()
		{
			if (analyticsService != null) analyticsService.LogEvent("mute_sound", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}

		public void LogEventMuteVibration()
		{
			if (analyticsService != null) analyticsService.LogEvent("mute_vibration", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}

		public void LogMainScreen()
		{
			if (analyticsService != null) analyticsService.LogEvent("main_screen", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}

		public void LogTapToPlay()
		{
			if (analyticsService != null) analyticsService.LogEvent("tap_to_play", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}

		public void LogRunPaused()
		{
			if (analyticsService != null) analyticsService.LogEvent("run_paused", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}

		public void LogRunResumed()
		{
			if (analyticsService != null) analyticsService.LogEvent("run_resumed", new Dictionary<string, string>()
			{
				// Compund event below:
				{ "game_time", GetGameTimeText() }
			});
		}


		/// <summary>
		/// The GLD service is fetched lazily and cached in a static. Every path returns obj; valid
		/// JSON overwrites its fields first. A missing service, empty JSON or a parse exception is
		/// only logged.
		/// </summary>
		public static T LoadObjFromPSDK<T>(T obj, string gldFilePath = "") where T : ScriptableObject
		{
			Debug.Log("LoadObjFromPSDK (" + typeof(T).Name + ") " + gldFilePath);

			// Fetches the service lazily on the first call, or after OnPsdkReady has reset it, and
			// caches it for later calls.
			if (remoteGldService == null) remoteGldService = PSDKMgr.Instance.GetGameLevelDataService();
			if (remoteGldService == null)
			{
				Debug.Log("Remote gld service is not ready");
				return obj != null ? obj : null;
			}

			string json = string.Empty;
			try
			{
				json = remoteGldService.GetDataFileContent(gldFilePath, "json");
				if (json == null || json.Length == 0)
				{
					Debug.Log("Data json is null or empty");
					return obj != null ? obj : null;
				}

				JsonUtility.FromJsonOverwrite(json, obj);

			}
			catch (Exception e)
			{
				Debug.Log("Failed to parse remote gld json. Exception message = " + e.Message + "\n\n json:\n " + json);
				return obj != null ? obj : null;
			}
			Debug.Log("Data json downloaded and parsed successfully");

			return obj;
		}
		#endregion Analytics

		#region Banners
		public void ShowBanner()
		{
			// Asks psdkMgr for the banner service again rather than using the cached field. The
			// field only gates the call, and a missing service counts as false.
			bool showBannerResult = bannerService != null && psdkMgr.GetBannersService().Show();
            Debug.Log("PsdkWrapper ShowBanner result=" + showBannerResult);
        }

		public void HideBanner()
		{
			if (bannerService != null)
				bannerService.Hide();
		}
		#endregion Banners

		#region RV
		/// <summary>
		/// Needs the ready gate, a rewarded ads service and an ad reported ready, all three.
		/// </summary>
		public bool IsRVReady()
		{
			return (isPsdkReady && rewardedAdsService != null && rewardedAdsService.IsAdReady());
		}

		/// <summary>
		/// Resolves false immediately when nothing can be shown. Otherwise the promise stays
		/// Pending until onRewardedAdDidClosedWithResultEvent passes the result through
		/// HandleRvResult.
		/// </summary>
		public IPromise<bool> ShowRV()
		{
			_showRVPromise = new Promise<bool>();

			if (!isPsdkReady)
			{
				_showRVPromise.Resolve(false);
			}
			else if (!IsRVReady())
			{
				_showRVPromise.Resolve(false);
			}
			else
			{
				rewardedAdsService.ShowAd();
			}
			return _showRVPromise;
		}



		/// <summary>
		/// The promise is resolved only while it is Pending, but RVClosedEvent is raised on every
		/// close result whether or not a promise was waiting.
		/// </summary>
		private void HandleRvResult(bool success)
		{
			if ((_showRVPromise != null) && (_showRVPromise.CurState == PromiseState.Pending))
				_showRVPromise.Resolve(success);

			RVClosedEvent(success);
		}

		#endregion RV
		#region Social Services

		public bool IsSocialServiceAvailable()
		{
			if (socialService == null)
				return false;

			return true;
		}

		public bool IsSocialConnected()
		{
			if (socialService == null)
				return false;

			return socialService.IsAuthenticated();
		}

		/// <summary>
		/// The connect and disconnect buttons are offered only where psdkData.IsGP is true, and
		/// show opposite states of IsAuthenticated.
		/// </summary>
		public bool ShouldShowSocialConnectButton()
		{
			if (socialService == null) return false;
            if (!dataHolder.psdkData.IsGP) return false;
			return !socialService.IsAuthenticated();
		}

		public bool ShouldShowSocialDisconnectButton()
		{
			if (socialService == null) return false;
            if (!dataHolder.psdkData.IsGP) return false;
            return socialService.IsAuthenticated();
		}

		public void RequestSocialConnect()
		{
			if (socialService != null)
				socialService.Authenticate();
		}

		public void RequestSocialDisconnect()
		{
			if (socialService == null)
				return;

			if (!dataHolder.psdkData.IsGP)
				return;

			socialService.SignOut();
		}

		public void PsdkEvents_OnSocialAuthenticate(bool result)
		{
			Debug.Log("PsdkWrapper PsdkEvents_OnSocialAuthenticate result=" + result.ToString());
			onSocialAuthenticate(result);
		}

		public void PsdkEvents_OnSocialSignOut()
		{
			Debug.Log("PsdkWrapper PsdkEvents_OnSocialSignOut");
			onSocialSignOut();
		}


		/// <summary>
		/// Example: the last sent score is 120. A score of 100 is skipped; 150 is sent, stored and
		/// persisted. Nothing is sent while LeaderboardId is empty.
		/// </summary>
		public void RequestUpdateLeaderboard(int score)
		{
			NativeLog("PsdkWrapper RequestUpdateLeaderboard score=" + score);

			if (socialService == null)
            {
				Debug.Log("PsdkWrapper socialService=null");
				return;
			}

			if (score > lastReportedLeaderboardScore && dataHolder.psdkData.LeaderboardId.Length > 0)
            {
				socialService.SetPlayerScore(dataHolder.psdkData.LeaderboardId, score);
				lastReportedLeaderboardScore = score;
				TTPlayerPrefs.SetInt("LastReportedLeaderboardScore", lastReportedLeaderboardScore);
			}
		}

		public void RequestOpenLeaderboard()
		{
			NativeLog("PsdkWrapper RequestOpenLeaderboard socialService=" + (socialService != null ? " is not null" : " is null"));
			if (socialService != null)
            {
				socialService.ShowLeaderboard();
			}
		}

		#region Achivements

		/// <summary>
		/// Returns true only when progress was actually sent: the service exists, networkCheck
		/// reports a connection, and the player is authenticated. The achievement id is mapped to
		/// its URL through psdkData and reported at 100.
		/// </summary>
		public bool RequestReportAchivement(string achivementId)
		{
			if (socialService == null)
			{
				return false;
			}

			Debug.Log("PSDK Report achivement: " + achivementId);
			if (networkCheck.HasInternetConnection()
				&& socialService.IsAuthenticated())
			{
				socialService.ReportProgress(dataHolder.psdkData.GetAchivUrl(achivementId), 100);
				return true;
			}
			return false;
		}

		public void RequestOpenAchivements()
		{
			NativeLog("PsdkWrapper RequestOpenLeaderboard socialService=" + (socialService != null ? " is not null" : " is null"));
			if (socialService != null)
			{
				socialService.ShowAchievements();
			}
		}
		#endregion Achivements

		#endregion Social Services

		#region Share Services

		/// <summary>
		/// Every share argument comes from psdkData; nothing is sent when the share service is
		/// missing.
		/// </summary>
		public void RequestShare()
		{
			if (shareService == null)
				return;

			shareService.ShareWithImage(dataHolder.psdkData.shareSubject, dataHolder.psdkData.shareBody, dataHolder.psdkData.AppStoreUrl, dataHolder.psdkData.shareHeader);
		}
		#endregion Share Services

		#region MoreApps Services
		/// <summary>
		/// Same as ShowInterstitialMoreApps; IsMoreAppsReady also reports the location because it
		/// goes through IsLocationReady.
		/// </summary>
		public IPromise<bool> RequestMoreApps()
		{
			return ShowLocation(PSDKLocation.moreApps);
		}

		public bool IsMoreAppsReady()
		{
			return IsLocationReady(PSDKLocation.moreApps);
		}
		#endregion MoreApps Services

		#region RateUs Services
		public void RequestRateUs(bool forced = false)
		{
			if (rateUsService != null)
			{
				rateUsService.Show(forced);
			}
		}
		#endregion RateUs Services

		#region Billing
		/// <summary>
		/// Only starts the restore; the result arrives later through onBillingPurchaseRestored and
		/// then NotifyOnBillingPurchaseRestored.
		/// </summary>
		public void RequestRestorePurchases()
		{
			NativeLog("PSDK Wrapper::Requesting Restore Purchase");
			if (billingService == null)
			{
				NativeLog("PSDK Wrapper::Billing Services::Null");
				return;
			}

			NativeLog("PSDK Wrapper::Restoring Purchases");
			billingService.RestorePurchases();
		}

		/// <summary>
		/// With Conditional, calls to this method are compiled only when UNITY_EDITOR is defined,
		/// so restore can be simulated in the editor without reaching the billing service.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		void ForceRestore() {
			PsdkEvents_BillingPurchaseRestored(true);
		}

		public bool IsRetoreInProgress()
		{
			return billingService != null && billingService.IsRestoreInProgress();
		}

		/// <summary>
		/// Forwards the restore result unchanged to NotifyOnBillingPurchaseRestored subscribers.
		/// </summary>
		public void PsdkEvents_BillingPurchaseRestored(bool restoreResult)
		{
			NotifyOnBillingPurchaseRestored(restoreResult);
		}

		public bool IsPurchased(string itemId)
		{
			return billingService != null && billingService.IsPurchased(itemId);
		}

		public void PurchaseItem(string itemId)
		{
			if (billingService != null)
				billingService.PurchaseItem(itemId);
		}

		public bool IsPurchaseInProgress()
		{
			return billingService != null && billingService.IsPurchaseInProgress();
		}

		public void PsdkEvents_NotifyOnBillingPurchaseRestored(bool success)
		{
		}

		/// <summary>
		/// Success raises BillingPurchaseCompleted; every other result code, including Failed,
		/// raises BillingPurchaseFailed with the same item id.
		/// </summary>
		public void PsdkEvents_BillingPurchaseComplete(PurchaseIAPResult result)
		{
			if (result.result == PurchaseIAPResultCode.Success)
				BillingPurchaseCompleted(result.purchasedItem.id);
			else if (result.result == PurchaseIAPResultCode.Failed)
				BillingPurchaseFailed(result.purchasedItem.id);
			else
				BillingPurchaseFailed(result.purchasedItem.id);
		}

		/// <summary>
		/// The billing errors argument is not passed on; subscribers only learn that initialisation
		/// finished.
		/// </summary>
		public void PsdkEvents_BillingInit(BillerErrors errors)
		{
			OnBillingInit();
		}

		public void ClearTransactions()
		{
			if (billingService != null)
				billingService.ClearTransactions();
		}

		public bool IsConsumable(string itemId)
		{
			return billingService != null && billingService.IsConsumable(itemId);
		}

		/// <summary>
		/// Returns the literal "Unavailable" when billing is missing; callers that display it will
		/// show that text.
		/// </summary>
		public string GetLocalizedPriceString(string itemId)
		{
			if (billingService == null)
				return "Unavailable";
			return billingService.GetLocalizedPriceString(itemId);
		}

		public string GetISOCurrencySymbol(string itemId)
		{
			if (billingService == null)
				return string.Empty;
			return billingService.GetISOCurrencySymbol(itemId);
		}

		public decimal GetPriceInLocalCurrency(string itemId)
		{
			return decimal.Zero;
		}

		/// <summary>
		/// Unlike IsPurchased and PurchaseItem, this maps the id through psdkData.GetInappStoreId
		/// before asking billing.
		/// </summary>
		public bool IsNoAdsItem(string itemId)
		{
			return billingService != null && billingService.IsNoAdsItem(dataHolder.psdkData.GetInappStoreId(itemId));
		}
		#endregion Billing

		#region DDNA
		/// <summary>
		/// Uses the LogEvent overload that takes a leading long and object-valued parameters, so
		/// numbers and bools keep their types. Nothing is sent while analytics is not ready.
		/// </summary>
		private void LogDDNAEvent(string event_name, Dictionary<string, object> event_data)
		{
			if (analyticsService != null)
				analyticsService.LogEvent(4L, event_name, event_data, false);
		}

		/// <summary>
		/// "begin" is 1 for a new run and 0 for a revive-continue, matching missionStartedType's
		/// "new" or "revived".
		/// </summary>
		public void LogDDNAMissionStarted(bool isContinue, int score)
		{
			Dictionary<string, object> tParams = new Dictionary<string, object>
			{
				{ "begin", isContinue ? 0 : 1 },
				{ "isTutorial", false },
				{ "missionName", "Bounce Run" },
				{ "missionStartedType", isContinue ? "revived" : "new" },
				{ "userScore", score }
			};

			LogDDNAEvent("missionStarted", tParams);
		}

		public void LogDDNAMissionFailed(bool isContinue, int heightReached, int perfectBouncePercent, int score)
        {
			Dictionary<string, object> tParams = new Dictionary<string, object>
			{
				{ "begin", isContinue ? 0 : 1 },
				{ "heightReached", heightReached },
				{ "isTutorial", false },
				{ "missionName", "Bounce Run" },
				{ "perfectBounceArea", perfectBouncePercent },
				{ "terminationReason", "Ball fell" },
				{ "userScore", score }
			};

			LogDDNAEvent("missionFailed", tParams);
		}

		/// <summary>
		/// Unlike missionFailed, this event carries no "begin" field; the isContinue argument is
		/// not sent.
		/// </summary>
		public void LogDDNAMissionAbandoned(bool isContinue, int heightReached, int perfectBouncePercent, int score)
		{
			Dictionary<string, object> tParams = new Dictionary<string, object>
			{
				{ "heightReached", heightReached },
				{ "isTutorial", false },
				{ "missionName", "Bounce Run" },
				{ "perfectBounceArea", perfectBouncePercent },
				{ "terminationReason", "Ball fell" },
				{ "userScore", score }
			};

			LogDDNAEvent("missionAbandoned", tParams);
		}

		public void LogDDNATutorialStep(int stepId, string stepName)
		{
			Dictionary<string, object> tParams = new Dictionary<string, object>
			{
				{ "stepType", "mandatory" },
				{ "tutorialStepID", stepId },
				{ "tutorialName", "FTUE" },
				{ "tutorialStepName", stepName }
			};

			LogDDNAEvent("tutorialStep", tParams);
		}

		#endregion DDNA
	}
}
