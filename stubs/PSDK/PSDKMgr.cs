// Stand-in for the ad and analytics kit (TabTale PSDK): the service manager and plain services.
// Each service prints what it is asked; ads show on the next frame and close a second later;
// billing answers unpaid; sign-in succeeds as a local player. The host's background/foreground
// entries raise the kit's music-pause and resume events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.Plugins.PSDK
{
	public class PSDKMgr : IPsdkServiceManager
	{
		public static PSDKMgr Instance { get; } = new PSDKMgr();

		readonly UnityEditorPsdkAppLifeCycleManager lifeCycle = new UnityEditorPsdkAppLifeCycleManager();
		readonly PsdkAnalytics analytics = new PsdkAnalytics();
		readonly PsdkBanners banners = new PsdkBanners();
		readonly PsdkLocations locations = new PsdkLocations();
		readonly PsdkRewardedAds rewardedAds = new PsdkRewardedAds();
		readonly PsdkBilling billing = new PsdkBilling();
		readonly PsdkSocial social = new PsdkSocial();
		readonly PsdkMisc misc = new PsdkMisc();

		/// <summary>
		/// Runs the project's splash service; its editor path tells the life-cycle manager that
		/// the splash is done, which starts the first session on the next frame.
		/// </summary>
		public void Setup()
		{
			Debug.Log("PSDK: setup");
			PsdkSplashService splash = new PsdkSplashService(this);
			splash.SetupSplash();
			splash.psdkStartedEvent();
		}

		public void AppIsReady()
		{
			Debug.Log("PSDK: app is ready");
		}

		public IPsdkServiceManager GetImplementation() => this;
		public IPsdkAppLifeCycleManager GetAppLifecycleManager() => lifeCycle;
		public IPsdkAnalytics GetAnalyticsService() => analytics;
		public IPsdkBanners GetBannersService() => banners;
		public IPsdkLocationManagerService GetLocationManagerService() => locations;
		public IPsdkRewardedAds GetRewardedAdsService() => rewardedAds;
		public IPsdkBilling GetBilling() => billing;
		public IPsdkSocial GetSocial() => social;
		public IPsdkShare GetShare() => misc;
		public IPsdkRateUs GetRateUs() => misc;
		public IPsdkCrashTool GetCrashMonitoringToolService() => misc;
		public IPsdkGameLevelData GetGameLevelDataService() => misc;
		public IPsdkNativeCampaign GetNativeCampaign() => misc;

		/// <summary>
		/// Host entry: the app goes to the background (the kit pauses the game's music).
		/// </summary>
		public static void HostBackground()
		{
			PsdkEventSystem.Instance.pauseGameMusicEvent?.Invoke(true);
		}

		/// <summary>
		/// Host entry: the app comes back as a new session, or restarted by the kit; the kit is
		/// ready again and the game's music resumes.
		/// </summary>
		public static void HostForeground(bool restart)
		{
			StartSession(restart ? AppLifeCycleResumeState.ALCRS_RESTART_APP : AppLifeCycleResumeState.ALCRS_NEW_SESSION);
			PsdkEventSystem.Instance.pauseGameMusicEvent?.Invoke(false);
		}

		internal static void StartSession(AppLifeCycleResumeState state)
		{
			PsdkEventSystem.Instance.onResumeEvent?.Invoke(state);
			PsdkEventSystem.Instance.onPsdkReady?.Invoke();
		}
	}

	public class UnityEditorPsdkAppLifeCycleManager : IPsdkAppLifeCycleManager
	{
		public IPsdkAppLifeCycleManager GetImplementation() => this;

		/// <summary>
		/// Next frame: the first resume (a new session), then onPsdkReady.
		/// </summary>
		public void SplashIsDone()
		{
			PsdkUpdater.Later(0, () => PSDKMgr.StartSession(AppLifeCycleResumeState.ALCRS_NEW_SESSION));
		}
	}

	/// <summary>
	/// The device splashes; never chosen here, where the platform is the editor.
	/// </summary>
	public class DevicePsdkSplash : IPsdkSplash
	{
		public bool SetupSplash() => true;
		public void psdkStartedEvent() { }
	}

	public class IphonePsdkSplash : DevicePsdkSplash
	{
		public IphonePsdkSplash(IPsdkServiceManager sm) { }
	}

	public class AndroidPsdkSplash : DevicePsdkSplash
	{
		public AndroidPsdkSplash(IPsdkServiceManager sm) { }
	}

	public static class PsdkUtils
	{
		public static void NativeLog(string msg)
		{
			Debug.Log(msg);
		}
	}

	/// <summary>
	/// The kit's hidden object: runs the kit's answers on later frames, in real (unscaled) time.
	/// </summary>
	public class PsdkUpdater : MonoBehaviour
	{
		static PsdkUpdater instance;
		readonly List<(float at, Action run)> due = new List<(float, Action)>();

		/// <summary>
		/// Runs the action once the seconds have passed, never within the current frame.
		/// </summary>
		public static void Later(float seconds, Action run)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("~PsdkUpdater");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<PsdkUpdater>();
			}
			instance.due.Add((Time.unscaledTime + seconds, run));
		}

		/// <summary>
		/// An ad shown over the game: music paused from the next frame, closed a second later.
		/// </summary>
		public static void ShowAd(Action shown, Action closed)
		{
			Later(0, () =>
			{
				PsdkEventSystem.Instance.pauseGameMusicEvent?.Invoke(true);
				shown?.Invoke();
				Later(1, () =>
				{
					PsdkEventSystem.Instance.pauseGameMusicEvent?.Invoke(false);
					closed();
				});
			});
		}

		void Update()
		{
			foreach (var d in due.ToArray())
			{
				if (Time.unscaledTime > d.at)
				{
					due.Remove(d);
					d.run();
				}
			}
		}
	}

	class PsdkAnalytics : IPsdkAnalytics
	{
		public void LogEvent(string eventName, Dictionary<string, string> eventParams, bool timed = false)
		{
			Print(eventName + (timed ? " (timed)" : ""), eventParams);
		}

		public void EndLogEvent(string eventName, Dictionary<string, string> eventParams)
		{
			Print(eventName + " (end)", eventParams);
		}

		public void LogEvent(long targets, string eventName, Dictionary<string, object> eventParams, bool timed)
		{
			Print(eventName, eventParams);
		}

		static void Print<V>(string eventName, Dictionary<string, V> eventParams)
		{
			Debug.Log("PSDK analytics: " + eventName + " {" + string.Join(", ", eventParams.Select(p => p.Key + "=" + p.Value)) + "}");
		}
	}

	class PsdkBanners : IPsdkBanners
	{
		public bool Show()
		{
			Debug.Log("PSDK banner: show");
			return true;
		}

		public void Hide()
		{
			Debug.Log("PSDK banner: hide");
		}
	}

	/// <summary>
	/// Every location is loaded; a shown one raises onShownEvent next frame and onClosedEvent a
	/// second later.
	/// </summary>
	class PsdkLocations : IPsdkLocationManagerService
	{
		bool visible;

		public void ReportLocation(string location) { }
		public bool IsLocationReady(string location) => true;
		public bool IsViewVisible() => visible;

		public long Show(string location)
		{
			Debug.Log("PSDK location: show " + location);
			visible = true;
			PsdkUpdater.ShowAd(() => PsdkEventSystem.Instance.onShownEvent?.Invoke(location, 1), () =>
			{
				visible = false;
				Debug.Log("PSDK location: closed " + location);
				PsdkEventSystem.Instance.onClosedEvent?.Invoke(location, 1);
			});
			return 1;
		}
	}

	/// <summary>
	/// A video is always ready and is always watched to the end.
	/// </summary>
	class PsdkRewardedAds : IPsdkRewardedAds
	{
		public bool IsAdReady() => true;

		public bool ShowAd()
		{
			Debug.Log("PSDK rewarded video: show");
			PsdkUpdater.ShowAd(null, () =>
			{
				Debug.Log("PSDK rewarded video: watched");
				PsdkEventSystem.Instance.onRewardedAdDidClosedWithResultEvent?.Invoke(true);
			});
			return true;
		}
	}

	/// <summary>
	/// Billing with no store: nothing is bought (unless a test says so), a purchase fails and a
	/// restore finds nothing to restore; each answer comes next frame.
	/// </summary>
	public class PsdkBilling : IPsdkBilling
	{
		static readonly HashSet<string> purchased = new HashSet<string>();
		bool purchasing, restoring;

		/// <summary>
		/// For tests only: IsPurchased answers true for this item from now on.
		/// </summary>
		public static void SetPurchasedForTest(string itemId)
		{
			purchased.Add(itemId);
		}

		public void InitBilling()
		{
			Debug.Log("PSDK billing: init");
			PsdkUpdater.Later(0, () => PsdkEventSystem.Instance.onBillingInit?.Invoke(BillerErrors.None));
		}

		public bool IsPurchased(string itemId) => purchased.Contains(itemId);
		public bool IsPurchaseInProgress() => purchasing;
		public bool IsRestoreInProgress() => restoring;
		public bool IsConsumable(string itemId) => false;
		public bool IsNoAdsItem(string itemId) => false;
		public string GetLocalizedPriceString(string itemId) => string.Empty;
		public string GetISOCurrencySymbol(string itemId) => string.Empty;

		public void PurchaseItem(string itemId)
		{
			Debug.Log("PSDK billing: purchase " + itemId + " (fails: no store)");
			purchasing = true;
			PsdkUpdater.Later(0, () =>
			{
				purchasing = false;
				PsdkEventSystem.Instance.onBillingPurchased?.Invoke(new PurchaseIAPResult { result = PurchaseIAPResultCode.Failed, purchasedItem = new InAppItem { id = itemId } });
			});
		}

		/// <summary>
		/// Reports false: nothing was restored.
		/// </summary>
		public void RestorePurchases()
		{
			Debug.Log("PSDK billing: restore (nothing to restore)");
			restoring = true;
			PsdkUpdater.Later(0, () =>
			{
				restoring = false;
				PsdkEventSystem.Instance.onBillingPurchaseRestored?.Invoke(false);
			});
		}

		public void ClearTransactions()
		{
			Debug.Log("PSDK billing: clear transactions");
			purchased.Clear();
		}
	}

	/// <summary>
	/// The first Init signs in silently; sign-in always succeeds as a local player.
	/// </summary>
	class PsdkSocial : IPsdkSocial
	{
		bool initDone, signedIn;

		public void Init()
		{
			Debug.Log("PSDK social: init");
			if (!initDone)
			{
				initDone = true;
				Authenticate();
			}
		}

		public void Authenticate()
		{
			Debug.Log("PSDK social: sign in as local player");
			PsdkUpdater.Later(0, () =>
			{
				signedIn = true;
				PsdkEventSystem.Instance.onSocialAuthenticate?.Invoke(true);
			});
		}

		public bool IsAuthenticated() => signedIn;

		public void SignOut()
		{
			Debug.Log("PSDK social: sign out");
			signedIn = false;
			PsdkUpdater.Later(0, () => PsdkEventSystem.Instance.onSocialSignOut?.Invoke());
		}

		public void SetPlayerScore(string leaderboardId, long score)
		{
			Debug.Log("PSDK social: leaderboard " + leaderboardId + " score " + score);
		}

		public void ShowLeaderboard()
		{
			Debug.Log("PSDK social: show leaderboard");
		}

		public void ReportProgress(string achievementId, double progress)
		{
			Debug.Log("PSDK social: achievement " + achievementId + " " + progress + "%");
		}

		public void ShowAchievements()
		{
			Debug.Log("PSDK social: show achievements");
		}
	}

	/// <summary>
	/// Share, rate-us, crash breadcrumbs, remote game data (none) and the native campaign (nothing
	/// to show).
	/// </summary>
	class PsdkMisc : IPsdkShare, IPsdkRateUs, IPsdkCrashTool, IPsdkGameLevelData, IPsdkNativeCampaign
	{
		public void ShareWithImage(string subject, string body, string url, string header)
		{
			Debug.Log("PSDK share: " + subject + " | " + body + " | " + url + " | " + header);
		}

		void IPsdkRateUs.Show(bool forced)
		{
			Debug.Log("PSDK rate us: show" + (forced ? " (forced)" : ""));
		}

		public void AddBreadCrumb(string breadCrumb)
		{
			Debug.Log("PSDK crash tool: " + breadCrumb);
		}

		public string GetDataFileContent(string path, string extension)
		{
			Debug.Log("PSDK game level data: " + path + "." + extension + " (none)");
			return null;
		}

		bool IPsdkNativeCampaign.Show(string location)
		{
			Debug.Log("PSDK native campaign: nothing to show at " + location);
			return false;
		}
	}
}
