// Stand-in for the ads package (AdManager, MonoSingleton<T>, ShowResult): interstitials are only
// printed, a rewarded video is watched to the end a second later, Exit quits the app.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One instance of T: the scene's, else one made on first use.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null) instance = FindObjectOfType<T>();
			if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
			return instance;
		}
	}
}

public enum ShowResult
{
	Failed,
	Skipped,
	Finished
}

public class AdManager : MonoSingleton<AdManager>
{
	public void ShowInter()
	{
		Debug.Log("AdManager: interstitial");
	}

	public void ShowRewardedAds(Action<ShowResult> onResult)
	{
		Debug.Log("AdManager: rewarded video");
		StartCoroutine(WatchCoro(onResult));
	}

	IEnumerator WatchCoro(Action<ShowResult> onResult)
	{
		yield return new WaitForSeconds(1f);
		Debug.Log("AdManager: rewarded video finished");
		onResult(ShowResult.Finished);
	}

	public void Exit()
	{
		Application.Quit();
	}
}
