// Stand-in for the game engine's player (UnityEngine): the program's start, the frame loop that
// runs the scripts' life cycle, scene loading, time, input, the application and its log. Host calls
// for tests and tries: Player.Step, Player.Run, Player.Reset, Input.Tap, Input.Press.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> mObjects = new List<GameObject>();
        internal static readonly List<Object> mDestroyQueue = new List<Object>();
        private static readonly List<Routine> mRoutines = new List<Routine>();
        internal static int mPendingLevel = -1;

        private class Routine
        {
            public MonoBehaviour mOwner;
            public Stack<IEnumerator> mStack = new Stack<IEnumerator>();
            public float mWait;
        }

        /// <summary>
        /// Loads scene 0 and plays frames until the game asks to quit.
        /// </summary>
        public static void Main()
        {
            Application.LoadLevel(0);
            do
            {
                Step();
            }
            while (!Application.quitRequested);
        }

        /// <summary>
        /// Plays frames for the given game time, at 60 frames a second.
        /// </summary>
        public static void Run(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds * 60f); frame++)
            {
                Step();
            }
        }

        /// <summary>
        /// Clears the whole world, as before the program starts.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject o in mObjects)
            {
                o.mDestroyed = true;
                o.mComponents.ForEach(c => c.mDestroyed = true);
            }
            mObjects.Clear();
            mDestroyQueue.Clear();
            mRoutines.Clear();
            Physics.mOverlaps.Clear();
            mPendingLevel = -1;
            Time.timeScale = 1f;
            Application.quitRequested = false;
            Input.Clear();
        }

        /// <summary>
        /// One frame of 1/60 s: Start, Update, coroutines, LateUpdate, animations, triggers, destroys
        /// and the scene load asked for last.
        /// </summary>
        public static void Step()
        {
            Time.deltaTime = Time.timeScale / 60f;
            Input.NextFrame();

            List<MonoBehaviour> starting;
            while ((starting = Scripts().Where(s => !s.mStarted).ToList()).Count > 0)
            {
                foreach (MonoBehaviour script in starting)
                {
                    script.mStarted = true;
                    Call(script, "Start");
                }
            }

            CallAll("Update");
            foreach (Routine routine in mRoutines.ToArray())
            {
                if (!routine.mOwner || !routine.mOwner.gameObject.activeInHierarchy || !Advance(routine))
                {
                    mRoutines.Remove(routine);
                }
            }
            CallAll("LateUpdate");

            foreach (Animation animation in Live().SelectMany(o => o.GetComponents<Animation>()))
            {
                animation.Advance(Time.deltaTime);
            }
            Physics.CheckTriggers();

            while (mDestroyQueue.Count > 0)
            {
                Object target = mDestroyQueue[0];
                mDestroyQueue.RemoveAt(0);
                DestroyNow(target);
            }

            if (mPendingLevel >= 0)
            {
                int level = mPendingLevel;
                mPendingLevel = -1;
                foreach (GameObject o in mObjects.Where(o => !o.mKeep && o.transform.parent == null).ToArray())
                {
                    DestroyNow(o);
                }
                Console.WriteLine("Loaded scene " + level);
                Assets.BuildScene(level);
            }
        }

        internal static IEnumerable<GameObject> Live()
        {
            return mObjects.Where(o => o.activeInHierarchy).ToArray();
        }

        private static IEnumerable<MonoBehaviour> Scripts()
        {
            return Live().SelectMany(o => o.GetComponents<MonoBehaviour>());
        }

        private static void CallAll(string methodName)
        {
            foreach (MonoBehaviour script in Scripts().Where(s => s.mStarted).ToArray())
            {
                if (script && script.gameObject.activeInHierarchy)
                {
                    Call(script, methodName);
                }
            }
        }

        private static void DestroyNow(Object target)
        {
            if (!Object.Alive(target))
            {
                return;
            }
            GameObject gameObject = target as GameObject;
            if (gameObject == null)
            {
                target.mDestroyed = true;
                Component component = target as Component;
                if (!ReferenceEquals(component, null))
                {
                    component.gameObject.mComponents.Remove(component);
                }
                return;
            }
            foreach (Transform child in gameObject.transform.mChildren.ToArray())
            {
                DestroyNow(child.gameObject);
            }
            gameObject.mDestroyed = true;
            mObjects.Remove(gameObject);
            foreach (Component component in gameObject.mComponents)
            {
                component.mDestroyed = true;
                Call(component, "OnDestroy");
            }
        }

        /// <summary>
        /// Calls the named method, public or not, with the given arguments where the script has it.
        /// </summary>
        internal static void Call(Component target, string methodName, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                           null, args.Select(a => a == null ? typeof(object) : a.GetType()).ToArray(), null);
            if (method != null)
            {
                method.Invoke(target, args);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Routine started = new Routine { mOwner = owner };
            started.mStack.Push(routine);
            if (Advance(started))
            {
                mRoutines.Add(started);
            }
        }

        /// <summary>
        /// Runs a coroutine to its next wait; false once it has ended.
        /// </summary>
        private static bool Advance(Routine routine)
        {
            routine.mWait -= Time.deltaTime;
            if (routine.mWait > 0f)
            {
                return true;
            }
            while (routine.mStack.Count > 0)
            {
                IEnumerator top = routine.mStack.Peek();
                if (!top.MoveNext())
                {
                    routine.mStack.Pop();
                    continue;
                }
                if (top.Current is WaitForSeconds)
                {
                    routine.mWait = ((WaitForSeconds)top.Current).mSeconds;
                    return true;
                }
                if (top.Current is IEnumerator)
                {
                    routine.mStack.Push((IEnumerator)top.Current);
                    continue;
                }
                return true;
            }
            return false;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Screen
    {
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
    }

    public static class Input
    {
        private static Vector3? mPendingTap;
        private static Vector3? mTap;
        private static readonly HashSet<string> mPendingKeys = new HashSet<string>();
        private static readonly HashSet<string> mKeys = new HashSet<string>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && mTap.HasValue; }
        public static bool GetKey(string name) { return mKeys.Contains(name); }
        public static bool GetKeyDown(string name) { return mKeys.Contains(name); }

        /// <summary>
        /// Host call: mouse button 0 is released at this screen point during the next frame.
        /// </summary>
        public static void Tap(Vector3 screenPoint)
        {
            mPendingTap = screenPoint;
        }

        /// <summary>
        /// Host call: the key goes down and is held during the next frame.
        /// </summary>
        public static void Press(string key)
        {
            mPendingKeys.Add(key);
        }

        internal static void NextFrame()
        {
            mTap = mPendingTap;
            mPendingTap = null;
            if (mTap.HasValue)
            {
                mousePosition = mTap.Value;
            }
            mKeys.Clear();
            mKeys.UnionWith(mPendingKeys);
            mPendingKeys.Clear();
        }

        internal static void Clear()
        {
            mPendingTap = null;
            mPendingKeys.Clear();
            NextFrame();
        }
    }

    public static class Application
    {
        /// <summary>
        /// This player can't confirm a genuine build, and nothing may say otherwise.
        /// </summary>
        public static bool genuineCheckAvailable { get { return true; } }
        public static bool genuine { get { return false; } }

        public static int targetFrameRate { get; set; }

        /// <summary>
        /// Host-settable, so that tests keep their saves in a folder of their own.
        /// </summary>
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PuzzleGame");

        /// <summary>
        /// Host-readable: the game has asked to quit.
        /// </summary>
        public static bool quitRequested { get; internal set; }

        public static void Quit()
        {
            quitRequested = true;
            Console.WriteLine("Quit");
        }

        /// <summary>
        /// The scene is built at the end of the frame; the last one asked for wins.
        /// </summary>
        public static void LoadLevel(int index)
        {
            Player.mPendingLevel = index;
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Assets.Load(path);
        }

        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
