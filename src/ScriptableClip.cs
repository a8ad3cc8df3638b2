/*
 * Serializable sound entry that hands out an AudioClip for a SoundId. The clip is either picked at
 * random from its loaded clips or, when loadOnDemand is set, fetched by path on each request.
 */
namespace ObroVik{
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class ScriptableClip {

	public SoundId soundId;
	public string soundName = string.Empty;
	public string path = string.Empty;
	public bool loadOnDemand = false;
	[SerializeField]
	public List<AudioClip> clips;

	
	public ScriptableClip()
	{
		
	}

	public ScriptableClip(SoundId soundId,AudioClip defaultSound = null)
	{
		this.soundId = soundId;
		soundName = soundId.ToString();
		clips = new List<AudioClip>();

		if (defaultSound != null) {
				clips.Add(defaultSound);
			}
	}

	public ScriptableClip(string soundName)
	{
		this.soundName = soundName;
	}

	public AudioClip GetSound()
	{

		// On-demand entries skip the clips list entirely.
		if (loadOnDemand) {
			return GetClipOnDemand();
		}

		if (clips.Count == 0){
			Debug.Log("GetSound for clip [" + soundName + " got 0 sounds!" );
			return null;
		}

		// The integer overload's upper bound is exclusive, so any index from 0 to Count-1 can be
		// returned.
		return clips[Random.Range(0,clips.Count)];
	}

	public AudioClip GetClipOnDemand()
	{
		return TTResourceLoader.GetAudioClip(path);
	}

	public void LoadClip()
	{
		var audioClip = TTResourceLoader.GetAudioClip(path);
		clips.Add(audioClip);
	}
	 public void UnloadClip()
	 {
		 clips[0].UnloadAudioData();
		 clips.Clear();
	 }

	 public void RefreshSoundName(bool overrideName)
	 {
		 // Fills the name from soundId when it is blank, and always when overrideName is true.
		 if (string.IsNullOrEmpty(soundName) | overrideName)
		 {
			 soundName = soundId.ToString();
		 }
	 }

}
}
