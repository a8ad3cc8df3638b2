using UnityEngine;

namespace ObroVik
{
    /// <summary>
    /// Loads data assets from Resources/Data, HUD prefabs from Resources/Hud and audio clips by path.
    /// </summary>
    public static class TTResourceLoader
    {
        public static T GetData<T>(string name) where T : Object
        {
            return Resources.Load<T>("Data/" + name);
        }

        public static GameObject GetHudPrefab(string name)
        {
            return Resources.Load<GameObject>("Hud/" + name);
        }

        public static AudioClip GetAudioClip(string path)
        {
            return Resources.Load<AudioClip>(path);
        }
    }
}
