namespace ObroVik{
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Store data: which store the build is for (isGP: Google Play, else the Apple store), the
/// store page urls, the in-app items' store ids, the leaderboard and the achievement urls.
/// </summary>
[CreateAssetMenu(fileName = "PsdkData", menuName = "ObroVik/Psdk Data")]
public class ScriptablePsdkData : ScriptableObject
{
	[Serializable]
	public class AchivUrl
	{
		public string id;
		public string url;
	}

	public bool isGP = true;
	public string appStoreUrlGP = string.Empty;
	public string appStoreUrlIOS = string.Empty;
	public string leaderboardId = string.Empty;
	public string shareSubject = string.Empty;
	public string shareBody = string.Empty;
	public string shareHeader = string.Empty;
	public List<InappData> inapps = new List<InappData>();
	public List<AchivUrl> achivUrls = new List<AchivUrl>();

	public bool IsGP { get { return isGP; } }
	public bool IsIOS { get { return !isGP; } }
	public string LeaderboardId { get { return leaderboardId; } }

	/// <summary>
	/// The store page of this build's store; set by SetUrls.
	/// </summary>
	public string AppStoreUrl { get; private set; }

	public void SetUrls()
	{
		AppStoreUrl = isGP ? appStoreUrlGP : appStoreUrlIOS;
	}

	/// <summary>
	/// The url of an achievement id, or null when it has none.
	/// </summary>
	public string GetAchivUrl(string id)
	{
		AchivUrl achiv = achivUrls.Find(x => x.id == id);
		return achiv == null ? null : achiv.url;
	}

	/// <summary>
	/// The item id of this store's id, or null when no item has it.
	/// </summary>
	public string GetItemIdOfIapId(string storeId)
	{
		InappData item = inapps.Find(x => StoreId(x) == storeId);
		return item == null ? null : item.id;
	}

	/// <summary>
	/// This store's id of an item id, or null when there is no such item.
	/// </summary>
	public string GetInappStoreId(string itemId)
	{
		InappData item = inapps.Find(x => x.id == itemId);
		return item == null ? null : StoreId(item);
	}

	string StoreId(InappData item)
	{
		return isGP ? item.iapIdGP : item.iapIdIOS;
	}
}
}
