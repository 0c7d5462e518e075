// Stand-in for the Game Jolt client (GameJolt.API, GameJolt.API.Core, GameJolt.UI): a sign-in
// service and game server, not rebuilt. Users, data-store values and unlocked trophies are kept in
// memory for this run; answers come through the callbacks on the next frame, as from a server.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameJolt.API.Core
{
    /// <summary>One instance on the object named "GameJoltAPI", made again when destroyed.</summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject host = GameObject.Find("GameJoltAPI");
                    if (host == null)
                    {
                        host = new GameObject("GameJoltAPI");
                        DontDestroyOnLoad(host);
                    }
                    instance = host.GetComponent<T>() ?? host.AddComponent<T>();
                }
                return instance;
            }
        }
    }
}

namespace GameJolt.API
{
    public class User
    {
        public string Name { get; }
        public User(string name) { Name = name; }
    }

    public class Manager : Core.MonoSingleton<Manager>
    {
        public User CurrentUser;

        internal void Answer(Action answer) { StartCoroutine(Later(answer)); }

        IEnumerator Later(Action answer)
        {
            yield return null;
            answer();
        }
    }

    public enum DataStoreOperation { Append }

    /// <summary>Each signed-in user's values; with no user signed in the answers are null or false.</summary>
    public static class DataStore
    {
        static readonly Dictionary<string, Dictionary<string, string>> stores = new Dictionary<string, Dictionary<string, string>>();

        internal static void Clear()
        {
            stores.Clear();
            Trophies.unlocked.Clear();
        }

        static Dictionary<string, string> Store(bool global)
        {
            User user = Manager.Instance.CurrentUser;
            if (!global && user == null) return null;
            string owner = global ? string.Empty : user.Name;
            if (!stores.ContainsKey(owner)) stores[owner] = new Dictionary<string, string>();
            return stores[owner];
        }

        public static void Get(string key, bool global, Action<string> callback)
        {
            Dictionary<string, string> store = Store(global);
            string value = store != null && store.TryGetValue(key, out string found) ? found : null;
            Manager.Instance.Answer(() => callback?.Invoke(value));
        }

        public static void Set(string key, string value, bool global, Action<bool> callback)
        {
            Dictionary<string, string> store = Store(global);
            if (store != null) store[key] = value;
            Manager.Instance.Answer(() => callback?.Invoke(store != null));
        }

        public static void Update(string key, string value, DataStoreOperation operation, bool global, Action<string> callback)
        {
            Dictionary<string, string> store = Store(global);
            string result = null;
            if (store != null && store.TryGetValue(key, out string old)) result = store[key] = old + value;
            Manager.Instance.Answer(() => callback?.Invoke(result));
        }
    }

    public enum TrophyDifficulty { Bronze }

    public class Trophy
    {
        public int ID { get; internal set; }
        public string Title { get; internal set; }
        public TrophyDifficulty Difficulty { get; internal set; }
        public bool Unlocked { get; internal set; }
    }

    /// <summary>Every positive ID is a trophy; each signed-in user's unlocked ones are kept.</summary>
    public static class Trophies
    {
        internal static readonly HashSet<(string, int)> unlocked = new HashSet<(string, int)>();

        public static void Get(int id, Action<Trophy> callback)
        {
            User user = Manager.Instance.CurrentUser;
            Trophy trophy = user == null || id <= 0 ? null : new Trophy { ID = id, Title = "Trophy " + id, Unlocked = unlocked.Contains((user.Name, id)) };
            Manager.Instance.Answer(() => callback?.Invoke(trophy));
        }

        public static void Unlock(Trophy trophy, Action<bool> callback)
        {
            User user = Manager.Instance.CurrentUser;
            bool done = user != null && trophy != null && unlocked.Add((user.Name, trophy.ID));
            if (done) trophy.Unlocked = true;
            Manager.Instance.Answer(() => callback?.Invoke(done));
        }
    }
}

namespace GameJolt.UI
{
    public class Manager : API.Core.MonoSingleton<Manager>
    {
        public SignInWindow signinWindow;

        void Awake()
        {
            GameObject window = new GameObject("SignInWindow");
            window.SetActive(false);
            window.transform.SetParent(transform, false);
            signinWindow = window.AddComponent<SignInWindow>();
        }

        public void ShowSignIn() { signinWindow.gameObject.SetActive(true); }
    }

    /// <summary>The window a user signs in on with a name, or closes.</summary>
    public class SignInWindow : MonoBehaviour
    {
        public void SignIn(string userName) { API.Manager.Instance.CurrentUser = new API.User(userName); }
        public void Close() { Dismiss(false); }
        public void Dismiss(bool success) { gameObject.SetActive(false); }
    }
}
