// Stand-in for the Unity engine: audio. A sound plays for its clip's length of unscaled time and prints "Sound: <clip name>" when it starts, with " (volume 0)" on a silent source.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A clip named after the file, as long as its WAV data chunk lasts at its byte rate.</summary>
        internal static AudioClip FromWav(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            int byteRate = 0, data = 0;
            for (int pos = 12; pos + 8 <= b.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(b, pos + 16);
                if (id == "data") data = size;
                pos += 8 + size + (size & 1);
            }
            return new AudioClip { name = Path.GetFileNameWithoutExtension(file), length = byteRate > 0 ? (float)data / byteRate : 0f };
        }

        public bool UnloadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] double end;
        [NonSerialized] readonly List<double> shots = new List<double>();

        /// <summary>True while the clip (looping or not) or a one-shot is still playing.</summary>
        public bool isPlaying
        {
            get
            {
                shots.RemoveAll(e => e <= Time.unscaledTime);
                return playing && (loop || Time.unscaledTime < end) || shots.Count > 0;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            end = Time.unscaledTime + clip.length;
            Heard(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            shots.Add(Time.unscaledTime + clip.length);
            Heard(clip);
        }

        /// <summary>A sound started on a silent source says so.</summary>
        void Heard(AudioClip clip) => Debug.Log("Sound: " + clip.name + (volume > 0f ? "" : " (volume 0)"));

        public void Stop()
        {
            playing = false;
            shots.Clear();
        }
    }

    public class AudioListener : Behaviour { }
}
