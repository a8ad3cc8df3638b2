// Stand-in for the ad and analytics kit (TabTale PSDK): its service interfaces, events, resume
// states and billing result types, as the game and the kit's own files in src/TabTale call them.
using System;
using System.Collections.Generic;

namespace TabTale.Plugins.PSDK
{
	public enum AppLifeCycleResumeState
	{
		ALCRS_NEW_SESSION,
		ALCRS_RESTART_APP
	}

	public enum PurchaseIAPResultCode
	{
		Success,
		Failed
	}

	public enum BillerErrors
	{
		None
	}

	public class InAppItem
	{
		public string id;
	}

	public class PurchaseIAPResult
	{
		public PurchaseIAPResultCode result;
		public InAppItem purchasedItem;
	}

	/// <summary>
	/// One shared instance of T, made on first use.
	/// </summary>
	public class PsdkSingleton<T> where T : class, new()
	{
		static T instance;
		public static T Instance => instance ?? (instance = new T());
	}

	/// <summary>
	/// The kit's events; the kit raises them, the game adds and removes handlers.
	/// </summary>
	public class PsdkEventSystem : PsdkSingleton<PsdkEventSystem>
	{
		public Action onPsdkReady;
		public Action<AppLifeCycleResumeState> onResumeEvent;
		public Action<string, long> onLocationLoadedEvent, onShownEvent, onClosedEvent, onShownFailedEvent;
		public Action<bool> pauseGameMusicEvent, onRewardedAdDidClosedWithResultEvent, onBillingPurchaseRestored, onSocialAuthenticate;
		public Action<PurchaseIAPResult> onBillingPurchased;
		public Action<BillerErrors> onBillingInit;
		public Action onSocialSignOut;
	}

	public interface IPsdkService { }

	public interface IPsdkSplash
	{
		bool SetupSplash();
		void psdkStartedEvent();
	}

	public interface IPsdkServiceManager
	{
		IPsdkServiceManager GetImplementation();
		IPsdkAppLifeCycleManager GetAppLifecycleManager();
	}

	public interface IPsdkAppLifeCycleManager
	{
		IPsdkAppLifeCycleManager GetImplementation();
	}

	public interface IPsdkAnalytics
	{
		void LogEvent(string eventName, Dictionary<string, string> eventParams, bool timed = false);
		void EndLogEvent(string eventName, Dictionary<string, string> eventParams);
		void LogEvent(long targets, string eventName, Dictionary<string, object> eventParams, bool timed);
	}

	public interface IPsdkBanners
	{
		bool Show();
		void Hide();
	}

	public interface IPsdkRewardedAds
	{
		bool IsAdReady();
		bool ShowAd();
	}

	public interface IPsdkLocationManagerService
	{
		void ReportLocation(string location);
		bool IsLocationReady(string location);
		/// <summary>
		/// 0 when nothing can be shown, else the shown location's attributes.
		/// </summary>
		long Show(string location);
		bool IsViewVisible();
	}

	public interface IPsdkBilling
	{
		void InitBilling();
		bool IsPurchased(string itemId);
		void PurchaseItem(string itemId);
		bool IsPurchaseInProgress();
		void RestorePurchases();
		bool IsRestoreInProgress();
		void ClearTransactions();
		bool IsConsumable(string itemId);
		bool IsNoAdsItem(string itemId);
		string GetLocalizedPriceString(string itemId);
		string GetISOCurrencySymbol(string itemId);
	}

	public interface IPsdkSocial
	{
		void Init();
		void Authenticate();
		bool IsAuthenticated();
		void SignOut();
		void SetPlayerScore(string leaderboardId, long score);
		void ShowLeaderboard();
		void ReportProgress(string achievementId, double progress);
		void ShowAchievements();
	}

	public interface IPsdkShare
	{
		void ShareWithImage(string subject, string body, string url, string header);
	}

	public interface IPsdkRateUs
	{
		void Show(bool forced);
	}

	public interface IPsdkCrashTool
	{
		void AddBreadCrumb(string breadCrumb);
	}

	public interface IPsdkGameLevelData
	{
		string GetDataFileContent(string path, string extension);
	}

	public interface IPsdkNativeCampaign
	{
		bool Show(string location);
	}
}
