/*
 * Drives the game's audio. A coroutine plays background music on two alternating sources. Combo
 * mode tweens that music down and brings in a separate combo source. Sound effects go to the first
 * idle source in a pool, looked up by id or name in a ScriptableSounds asset. Shared state ties
 * these paths together: bgVolume carries the background level between fades, musicIsPaused makes
 * the fade callbacks hold volumes at zero, and fadeMusicTween holds the single music fade in
 * progress so a new combo switch can cancel it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObroVik
{
    public class TTAudioManager : TTBehaviour
    {
        public List<AudioSource> bgAudioSources;
        public List<AudioSource> sfxAudioSources;
        public AudioClip intro;
        public List<AudioClip> loops;
        public List<AudioClip> breaks;
        public AudioSource comboAudioSource;
        public AudioClip comboStartSfx;

        public GameObject bgAudioHolder;
        public GameObject sfxAudioHolder;

        AudioSource currentPlayingAudioSource;
        AudioSource prevPlayingAudioSource;
        public ScriptableSounds soundsData;
        IEnumerator bgCoroutine;
        bool isFirstBGChannel;
        public float fadeInTime = 0.5f;
        public float fadeOutTime = 0.5f;
        float crossFadeTime = 0.25f;

        float bgVolume = 1;
        LTDescr fadeMusicTween;

        bool musicIsPaused = false;

        public override void Awake()
        {
            base.Awake();
            TurnOffOtherAudioListeners();
            // The source lists are rebuilt from the holders' children, replacing whatever the
            // inspector lists held; the background list needs at least two entries for the
            // alternating playback.
            bgAudioSources = bgAudioHolder.GetComponentsInChildren<AudioSource>().ToList();
            sfxAudioSources = sfxAudioHolder.GetComponentsInChildren<AudioSource>().ToList();
            AddListeners();
        }

        public void StartBGMusic()
        {
            StartCoroutine(PlayBGMusicCoro());
        }

        public IEnumerator PlayBGMusicCoro()
        {
            // Waits one frame before the first clip starts.
            yield return 0;

            if (!TTUserSettings.MusicOn)
            {
                // With music off, playback still runs but at zero volume, so turning music on
                // later resumes mid-sequence.
                PauseMusic();
            }

            while (true)
            {
                PlaySelectedBG(intro);
                var currentClip = intro;
                var nextClips = new List<AudioClip>();
                // The intro gets 24 seconds, then six 16-second picks follow before the intro
                // plays again.
                yield return new WaitForSeconds(24);

                for (int i = 0; i < 6; i++)
                {
                    nextClips.Clear();
                    nextClips.AddRange(loops);

                    // we dont want to play 2 breaks after each other
                    if(!currentClip.name.StartsWith("brake"))
                    {
                        nextClips.AddRange(breaks);
                    }
                    
                    // make sure the last switch dont repeat itself
                    nextClips.Remove(currentClip);
                    currentClip = nextClips.SelectRandom(1).First();

                    PlaySelectedBG(currentClip);
                    yield return new WaitForSeconds(16);
                }
            }
        }

        private void PlaySelectedBG(AudioClip clip)
        {
            // Consecutive clips go to different sources, flipping the flag after each call.
            if(isFirstBGChannel)
            {
                bgAudioSources.ElementAt(0).PlayOneShot(clip);
            }
            else
            {
                bgAudioSources.ElementAt(1).PlayOneShot(clip);
            }

            isFirstBGChannel = !isFirstBGChannel;
        }

        private void StopTweenAndCallEnd()
        {
            if(fadeMusicTween != null)
            {
                LeanTween.cancel(fadeMusicTween.id, true); // call OnComplete
                fadeMusicTween = null;
            }
        }

        private void StopTween() {
            if(fadeMusicTween != null)
            {
                LeanTween.cancel(fadeMusicTween.id); // dont call OnComplete
                fadeMusicTween = null;
            }
        }

        public void SetComboOn()
        {
            // Cancels any running fade without its end callback, so a pending combo-off end cannot
            // stop the combo source.
            StopTween();

            DoPlaySpecialBGSFX(comboStartSfx);
            DoPlaySpecialBGSFX(SoundId.combo_on);

            // fade down the bg music
            fadeMusicTween = LeanTween.value(gameObject, FadeBGNormalToCombo, bgVolume, 0, 0.5f)
                .setOnComplete(FadeBGNormalToComboEnded);
        }

        void FadeBGNormalToCombo(float value) {
            // With music off, neither volumes nor bgVolume change; while paused, bgVolume tracks
            // the fade but the sources stay at zero.
            if(TTUserSettings.MusicOn)
            {
                bgVolume = value;
		        bgAudioSources.ElementAt(0).volume =  musicIsPaused ? 0 : value;
		        bgAudioSources.ElementAt(1).volume =  musicIsPaused ? 0 : value;
            }
        }

        private void FadeBGNormalToComboEnded() {
            // The combo source starts even when muted, so unpausing can make it audible mid-track.
            comboAudioSource.volume = TTUserSettings.MusicOn && !musicIsPaused ? 1 : 0;
            comboAudioSource.Play();
            fadeMusicTween = null;
        }

        public void SetComboOff()
        {
            StopTween();

            // Always fades from 0 to 1 over 1.1 s, whatever the current background level.
            fadeMusicTween = LeanTween.value(gameObject, FadeBGComboToNormal, 0, 1, 1.1f)
                .setOnComplete(FadeBGComboToNormalEnded);
        }

        void FadeBGComboToNormal(float value) {
            if(TTUserSettings.MusicOn)
            {
                bgVolume = value;
		        bgAudioSources.ElementAt(0).volume = musicIsPaused ? 0 : value;
		        bgAudioSources.ElementAt(1).volume = musicIsPaused ? 0 : value;
                // The combo source mirrors the background; example: at 0.25 the background is 0.25
                // and combo is 0.75.
                comboAudioSource.volume = musicIsPaused ? 0 : 1 - value;
            }
        }

        private void FadeBGComboToNormalEnded() {
            comboAudioSource.Stop();
            fadeMusicTween = null;
        }

        void TurnOffOtherAudioListeners()
        {
            // If this object has no listener, the comparison never matches and every active
            // listener found is disabled.
            var myListener = GetComponent<AudioListener>();
            var sceneListeners = FindObjectsOfType<AudioListener>().ToList();
            sceneListeners.ForEach(x =>
            {
                if(x != myListener)
                {
                    x.enabled = false;
                }
            });
        }

        public void PauseMusic()
        {
            musicIsPaused = true;

            // Sound-effect sources are muted as well, not just music.
            comboAudioSource.volume = 0;

            bgAudioSources.ForEach(x => {
                x.volume = 0;
            });

            sfxAudioSources.ForEach(x => {
                x.volume = 0;
            });
        }

        public void UnPauseMusic()
        {
            musicIsPaused = false;

            sfxAudioSources.ForEach(x => {
                x.volume = 1;
            });

            // If the combo track is playing, the background stays silent, matching the state after
            // a combo-on fade.
            float music_target = comboAudioSource.isPlaying ? 0 : 1;

            bgAudioSources.ForEach(x => {
                x.volume = music_target;
            });

            comboAudioSource.volume = 1;
        }

        public void DoPlaySpecialBGSFX(SoundId soundId)
        {
            Debug.Log("DoPlaySpecialBGSFX: " + soundId);
            // Special background effects are gated by the music setting but play through the
            // sound-effect pool.
            if (TTUserSettings.MusicOn)
            {
                var clip = GetSound(soundId);
                PlaySFX(clip);
            }
        }

        public void DoPlaySpecialBGSFX(AudioClip clip)
        {
            Debug.Log("DoPlaySpecialBGSFX: " + clip.name);
            if (TTUserSettings.MusicOn)
            {
                PlaySFX(clip);
            }
        }

        // SFX

        public void DoPlaySFX(SoundId soundId)
        {
            if(TTUserSettings.SfxOn)
            {
                var clip = GetSound(soundId);
                PlaySFX(clip);
            }
        }

        public void DoPlaySFX(string soundName)
        {
            if(TTUserSettings.SfxOn)
            {
                var clip = GetSound(soundName);
                PlaySFX(clip);
            }
        }

        public void DoStopSFX(SoundId soundId)
        {
            var clip = GetSound(soundId);
            // Only the first playing source holding this clip is stopped; clearing its clip keeps
            // later searches from matching it.
            var source = sfxAudioSources.FirstOrDefault(x => x.clip == clip && x.isPlaying == true);
            if (source != null)
            {
                source.clip = null;
                source.Stop();
            }
        }

        public void DoStopSFX(string soundName)
        {
            var clip = GetSound(soundName);
            var source = sfxAudioSources.FirstOrDefault(x => x.clip == clip && x.isPlaying == true);
            if (source != null)
            {
                source.clip = null;
                source.Stop();
            }
        }

        void AddListeners()
        {
            PSDKWrapper.PauseGameMusicEvent += PSDKWrapper_PauseGameMusicEvent;
        }

        void PSDKWrapper_PauseGameMusicEvent(bool pause)
        {
            // Unpausing is skipped when the user has music off, so the external event cannot
            // override that setting.
            if(pause)
            {
                PauseMusic();
            }
            else if(TTUserSettings.MusicOn)
            {
                UnPauseMusic();
            }
        }

        void RemoveListeners()
        {
            PSDKWrapper.PauseGameMusicEvent -= PSDKWrapper_PauseGameMusicEvent;
        }

        void CrossFade(AudioSource fromSource, AudioSource toSource, AudioClip clip, bool loop = true, float volume = 1)
        {
            // The fade-out and fade-in run at the same time over crossFadeTime.
            FadeOut(fromSource, crossFadeTime);
            FadeIn(toSource, volume, crossFadeTime);
        }


        void FadeOut(AudioSource source, float fadeTime = 0.25f)
        {
            // Eases from the source's current volume to zero, then stops it.
            LeanTween.value(source.gameObject, f => source.volume = f,
                source.volume, 0, fadeTime).setEaseInOutSine().setOnComplete(() =>
                {
                    source.Stop();
                });
        }

        void FadeIn(AudioSource source, float volume = 1, float fadeTime = 0.25f)
        { 
            // Starting at zero before Play avoids a burst at the old volume.
            source.volume = 0;
            source.Play();
            LeanTween.value(source.gameObject, f => source.volume = f, 0, volume, fadeTime).setEaseInOutSine();
        }

        AudioClip GetSound(string soundName)
        {
            var theSound = soundsData.sounds.FirstOrDefault(x => x.soundName == soundName);
            // A missing entry logs an error and returns null, which PlaySFX then reports and
            // ignores.
            if (theSound == null)
            {
                Debug.LogError("no clip found with name: " + soundName);
                return null;
            }
            return theSound.GetSound();
        }

        AudioClip GetSound(SoundId soundId)
        {
            var theSound = soundsData.sounds.FirstOrDefault(x => x.soundId == soundId);
            if (theSound == null)
            {
                Debug.LogError("no clip found with id: " + soundId);
                return null;
            }
            return theSound.GetSound();
        }

        void PlaySFX(AudioClip clip, bool loop = false, float vol = 1)
        {
            if(clip == null)
            {
                Debug.LogError("no clip found");
                return;
            }

            // The pool size caps how many effects sound at once; when every source is busy the new
            // sound is dropped with a warning.
            var source = sfxAudioSources.FirstOrDefault(x => x.isPlaying == false);
            if (source != null)
            {
                source.loop = loop;
                source.volume = vol;
                source.clip = clip;
                source.Play();
                return;
            }

            Debug.LogWarning("Blocked sound " + clip.name + ", all sound sources are playing");
        }

        public void MusicTurnedOff()
        {
            PauseMusic();
        }

        public void MusicTurnedOn()
        {
            UnPauseMusic();
        }


    }
}
