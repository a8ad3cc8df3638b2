// Stand-in for the Unity engine: assets (Resources, JsonUtility, PlayerPrefs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Loads from the Resources folder next to the program: a ScriptableObject from path.json, an
    /// AudioClip from path.wav, else what the host registered. The same path gives the same asset.
    /// </summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (!loaded.TryGetValue(path, out var o) || !type.IsInstanceOfType(o))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && File.Exists(file + ".json"))
                {
                    o = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), o);
                    o.name = Path.GetFileName(path);
                }
                else if (type.IsAssignableFrom(typeof(AudioClip)) && File.Exists(file + ".wav")) o = AudioClip.FromWav(file + ".wav");
                else registered.TryGetValue(path, out o);
                if (o != null) loaded[path] = o;
            }
            return type.IsInstanceOfType(o) ? o : null;
        }

        /// <summary>
        /// This stub does nothing and returns nothing, unlike Unity, where the call unloads assets
        /// that are no longer referenced and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Unity's field rules over Newtonsoft.Json: public and [SerializeField] fields, no properties.</summary>
    public static class JsonUtility
    {
        class Rules : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t) => Copier.Fields(t, true).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
            {
                var p = base.CreateProperty(m, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Rules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Formatting.None, settings);
        public static T FromJson<T>(string json)
        {
            object o = Object.Create(typeof(T));
            FromJsonOverwrite(json, o);
            return (T)o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    prefs = File.Exists(loadedFrom)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, object>();
                }
                return prefs;
            }
        }

        /// <summary>
        /// Each set writes the file at once in this stub, while Unity keeps changes in memory until
        /// Save or a normal quit.
        /// </summary>
        static void Set(string key, object value)
        {
            Prefs[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Prefs.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
    }
}
