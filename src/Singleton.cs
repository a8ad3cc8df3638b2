using UnityEngine;

namespace ObroVik
{
    /// <summary>
    /// One shared instance per type: the one in the scene, else one made from the Resources prefab
    /// at pathToResource when there is one, else a new object. It is kept across scene loads.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;
        protected static string pathToResource;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        // The subclass's static constructor sets pathToResource, so it runs first.
                        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
                        GameObject prefab = string.IsNullOrEmpty(pathToResource) ? null : Resources.Load<GameObject>(pathToResource);
                        GameObject go = prefab != null ? Instantiate(prefab) : new GameObject(typeof(T).Name);
                        instance = go.GetComponent<T>();
                        if (instance == null)
                        {
                            instance = go.AddComponent<T>();
                        }
                    }
                    DontDestroyOnLoad(instance.gameObject);
                }
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null)
            {
                instance = this as T;
                DontDestroyOnLoad(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
