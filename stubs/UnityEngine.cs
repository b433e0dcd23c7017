// Stand-in for the Unity engine (UnityEngine), which can't be had here: the members that the game's
// scripts call, a scene of GameObjects and a frame loop of its own (EngineLoop). It renders nothing:
// showing or hiding an object and playing a sound each write a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// The object, and a GameObject's components, count as null at once in this stub; Unity
        /// destroys them only after the current frame's updates.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                foreach (Component component in gameObject.components)
                {
                    component.destroyed = true;
                }
                EngineLoop.objects.Remove(gameObject);
            }
            obj.destroyed = true;
        }

        // The stand-in's scene is never unloaded, only quit, so every object already outlives a load.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = (object)a == null || a.destroyed;
            bool bIsNull = (object)b == null || b.destroyed;
            if (aIsNull || bIsNull)
            {
                return aIsNull && bIsNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            EngineLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.name = name;
            component.gameObject = this;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                // Awake runs here even if the GameObject is inactive; Unity waits until the object
                // is first activated.
                EngineLoop.Awake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Only activeSelf and a line change here: the object's behaviours still start and their
        /// coroutines go on, while Unity stops coroutines and holds back Start on an inactive
        /// object.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                activeSelf = value;
                Console.WriteLine("[screen] " + name + (value ? " shown" : " hidden"));
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Returns nothing here, unlike Unity's StartCoroutine, which returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            EngineLoop.StartCoroutine(this, routine);
        }
    }

    // The stand-in's own frame loop, in place of Unity's player: what Unity does between frames.
    public static class EngineLoop
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float waited;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();

        internal static void Awake(MonoBehaviour behaviour)
        {
            starting.Add(behaviour);
            Send(behaviour, "Awake");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            if (steps.MoveNext())
            {
                routines.Add(new Routine { owner = owner, steps = steps });
            }
        }

        static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                // An exception from the message stops the caller here; Unity logs it and goes on.
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }

        // One frame: Start of each new behaviour, then each coroutine whose wait is over goes on.
        public static void RunFrame(float deltaTime)
        {
            // No Update or LateUpdate is sent in this stub; Unity calls them on each active,
            // enabled behaviour every frame.
            Time.deltaTime = deltaTime;
            MonoBehaviour[] newBehaviours = starting.ToArray();
            starting.Clear();
            foreach (MonoBehaviour behaviour in newBehaviours)
            {
                if (behaviour != null)
                {
                    Send(behaviour, "Start");
                }
            }

            foreach (Routine routine in routines.ToArray())
            {
                if (routine.owner == null)
                {
                    routines.Remove(routine);
                }
                else if (IsOver(routine, deltaTime))
                {
                    routine.waited = 0;
                    if (!routine.steps.MoveNext())
                    {
                        routines.Remove(routine);
                    }
                }
            }
        }

        static bool IsOver(Routine routine, float deltaTime)
        {
            WaitForSeconds wait = routine.steps.Current as WaitForSeconds;
            if (wait != null)
            {
                routine.waited += deltaTime;
                return routine.waited >= wait.seconds;
            }
            WWW www = routine.steps.Current as WWW;
            return www == null || www.isDone;
        }

        // Runs frames, each deltaTime seconds long, until no behaviour waits to start and no coroutine waits.
        public static void RunUntilIdle(float deltaTime)
        {
            while (starting.Count > 0 || routines.Count > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(deltaTime));
                RunFrame(deltaTime);
            }
        }

        public static void Quit()
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                foreach (Component component in gameObject.components)
                {
                    if (component is MonoBehaviour)
                    {
                        Send((MonoBehaviour)component, "OnApplicationQuit");
                    }
                }
            }
            foreach (GameObject gameObject in objects.ToArray())
            {
                // No OnDisable or OnDestroy is sent here, though Unity calls them as it quits.
                Object.Destroy(gameObject);
            }
            starting.Clear();
            routines.Clear();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        IPhonePlayer,
        LinuxPlayer
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "Game");

        // This machine's; a test may set another.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        // As in Unity, the folder is there once asked for; a test sets its own.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }
    }

    // The stand-in has no inspector to show the header in.
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Public properties are written too in this stub, while Unity's JsonUtility writes fields
        /// only.
        /// </summary>
        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // Only the name is kept; the stub ignores the sample count, channels, frequency and
            // stream flag.
            return new AudioClip { name = name };
        }
    }

    // Stands in for the sound device too: playing writes a line naming the clip.
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("[sound] " + clip.name);
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    // Real HTTP: new WWW(url) is a GET, new WWW(url, form) a POST of the form's fields.
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task request;
        string body = "";
        string failure;

        public WWW(string url)
        {
            request = Send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public WWW(string url, WWWForm form)
        {
            request = Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form.fields) });
        }

        async Task Send(HttpRequestMessage message)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(message, cancel.Token))
                {
                    body = await response.Content.ReadAsStringAsync(cancel.Token);
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        public bool isDone
        {
            get { return request.IsCompleted; }
        }

        public string error
        {
            get { return isDone ? failure : null; }
        }

        public string text
        {
            get { return isDone ? body : ""; }
        }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public virtual string text { get; set; }
    }
}
