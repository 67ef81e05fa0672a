// Stand-in for the Unity engine, which can't be had here: only the members the scripts call, and
// the engine's part of running them (Awake, Start and Update, called by name as the engine does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public GameObject gameObject;
        internal bool started;

        /// <summary>
        /// Unlike Unity, which copies the original's whole GameObject with all its components and
        /// their field values, this makes a new GameObject holding one fresh T whose fields keep
        /// their defaults.
        /// </summary>
        public static T Instantiate<T>(T original) where T : MonoBehaviour, new()
        {
            return new GameObject(original.gameObject.name + "(Clone)").AddComponent<T>();
        }
    }

    public class GameObject
    {
        public static List<GameObject> all = new List<GameObject>();
        public string name;
        public bool activeSelf = true;
        List<MonoBehaviour> _scripts = new List<MonoBehaviour>();

        public GameObject(string name) { this.name = name; all.Add(this); }
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T script = new T { gameObject = this };
            _scripts.Add(script);
            call(script, "Awake");
            return script;
        }

        // One frame: Start once, then Update, on each script of each active GameObject.
        public static void step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (GameObject g in all.FindAll(g => g.activeSelf))
                foreach (MonoBehaviour s in g._scripts.ToArray()) {
                    if (!s.started) call(s, "Start");
                    s.started = true;
                    call(s, "Update");
                }
        }

        static void call(MonoBehaviour script, string method)
        {
            // Only non-public methods are found here, so a public Awake, Start or Update is
            // skipped, whereas Unity calls them too.
            script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(script, null);
        }
    }

    public static class Time { public static float deltaTime; }

    public static class Debug { public static void Log(object message) { Console.WriteLine(message); } }

    // Each key is kept in a file KEY.pref of the working folder, so that it outlives a run.
    public static class PlayerPrefs
    {
        public static string GetString(string key, string defaultValue) { return File.Exists(key + ".pref") ? File.ReadAllText(key + ".pref") : defaultValue; }
        public static void SetString(string key, string value) { File.WriteAllText(key + ".pref", value); }
    }

    public class UnityEvent
    {
        Action _listeners;
        public void AddListener(Action listener) { _listeners += listener; }
        public void Invoke() { _listeners?.Invoke(); }
    }

    public class UnityEvent<T>
    {
        Action<T> _listeners;
        public void AddListener(Action<T> listener) { _listeners += listener; }
        public void Invoke(T value) { _listeners?.Invoke(value); }
    }
}

namespace UnityEngine.UI
{
    public class Text { public string text; }

    public class Button { public UnityEvent onClick = new UnityEvent(); }

    public class Toggle
    {
        bool _isOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return _isOn; }
            set { if (value != _isOn) onValueChanged.Invoke(_isOn = value); }
        }
    }

    public class Dropdown
    {
        public List<string> options = new List<string>();
        public int value;
        public void ClearOptions() { options.Clear(); }
        public void AddOptions(List<string> options) { this.options.AddRange(options); }
    }
}

namespace UnityEngine.EventSystems { class EventSystem { } }
