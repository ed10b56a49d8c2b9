// A stand-in for the Unity engine's player, not a rebuild: what the engine does to run a game, driven
// here by the start and the tests, with no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Boots the game, loads scenes built in code and runs frames.
    /// </summary>
    public static class Player
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Behaviour> behaviours = new();
        internal static bool quit;

        private static readonly List<(Behaviour owner, IEnumerator routine)> routines = new();
        private static readonly System.Diagnostics.Stopwatch clock = new();
        private static IntPtr window;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowExW(uint exStyle, string className, string windowName, uint style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        /// <summary>
        /// Starts a new run of the game: what an earlier run left is gone, the game window is made at the
        /// desktop's origin and the screen's size (none in batch mode), then the game assembly's
        /// BeforeSceneLoad methods run.
        /// </summary>
        public static void Boot(bool batchMode = false)
        {
            foreach (GameObject go in objects.ToArray())
            {
                Object.Destroy(go);
            }
            routines.Clear();
            quit = false;

            DestroyWindow(window);
            // An overlapped, visible window with WS_EX_APPWINDOW, as the engine makes it.
            window = batchMode ? IntPtr.Zero : CreateWindowExW(0x40000u, "UnityWndClass", "Game", 0x10CF0000u,
                0, 0, Screen.width, Screen.height, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            foreach (MethodInfo method in Assembly.Load("Assembly-CSharp").GetTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)
                {
                    method.Invoke(null, null);
                }
            }
            clock.Restart();
        }

        /// <summary>
        /// Drops the objects that DontDestroyOnLoad does not keep, builds the new scene, then raises
        /// sceneLoaded.
        /// </summary>
        public static void LoadScene(string name, Action build)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null && !go.kept)
                {
                    Object.Destroy(go);
                }
            }
            build();
            SceneManager.Loaded(name);
        }

        /// <summary>
        /// Applies a pending resolution, calls Start on the behaviours new since the last frame, then
        /// Update, the coroutines, and LateUpdate. False, with nothing run, once the game has quit.
        /// </summary>
        public static bool Frame()
        {
            if (quit)
            {
                return false;
            }

            Time.unscaledDeltaTime = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            Screen.Apply();

            foreach (Behaviour behaviour in Ordered().Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                // An IEnumerator Start is a coroutine, run here to its first yield.
                if (behaviour.Send("Start") is IEnumerator routine && routine.MoveNext())
                {
                    routines.Add((behaviour, routine));
                }
            }

            Run("Update");
            foreach (var entry in routines.ToArray())
            {
                // A coroutine ends with its behaviour.
                if (!entry.owner || !entry.routine.MoveNext())
                {
                    routines.Remove(entry);
                }
            }
            Run("LateUpdate");
            return true;
        }

        private static void Run(string message)
        {
            foreach (Behaviour behaviour in Ordered())
            {
                // One that an earlier script destroyed or switched off in this pass is left out.
                if (behaviour && behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.Send(message);
                }
            }
        }

        // The active and enabled behaviours in DefaultExecutionOrder order, and in the order they were
        // added where that is the same.
        private static List<Behaviour> Ordered() => behaviours
            .Where(behaviour => behaviour.isActiveAndEnabled)
            .OrderBy(behaviour => behaviour.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0)
            .ToList();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode
    {
        Single,
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void Loaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
    }
}
