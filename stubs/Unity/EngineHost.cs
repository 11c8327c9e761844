// Stand-in for the Unity player itself, for the host only: data paths, scenes and prefabs
// registered as builders, frame stepping, and a real-time loop that takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 30f;

        public static void SetPaths(string persistentDataPath, string streamingAssetsPath, string resourcesPath)
        {
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
            Application.streamingAssetsPath = streamingAssetsPath;
            Resources.root = resourcesPath;
        }

        public static void RegisterScene(int buildIndex, Action build) { SceneManager.scenes[buildIndex] = build; }
        public static void RegisterPrefab(string path, Func<GameObject> build) { Resources.prefabs[path] = build; }
        public static void LoadScene(int buildIndex) { SceneManager.LoadScene(buildIndex); }
        public static bool QuitRequested { get { return Application.quitRequested; } }

        /// <summary>Every live object, roots in order, each followed by its children.</summary>
        public static IEnumerable<GameObject> Objects { get { return Engine.Live(); } }

        public static void Step(float deltaTime = FrameTime) { Engine.Frame(deltaTime); }

        /// <summary>Runs frames in real time for the given seconds.</summary>
        public static void Wait(float seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            double last = 0;
            while (watch.Elapsed.TotalSeconds < seconds && !QuitRequested)
            {
                Thread.Sleep((int)(FrameTime * 1000));
                System.Windows.Forms.Application.DoEvents();
                double now = watch.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
            }
        }

        /// <summary>Runs frames in real time, handing each typed line to the command handler between frames, until quit.</summary>
        public static void Run(TextReader input, Action<string> command)
        {
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            bool ended = false;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Enqueue(line);
                ended = true;
            });
            reader.IsBackground = true;
            reader.Start();
            while (!QuitRequested)
            {
                string line;
                while (lines.TryDequeue(out line) && !QuitRequested) command(line);
                if (ended && lines.IsEmpty) break;
                Wait(FrameTime);
            }
        }

        /// <summary>Destroys every object, kept ones too, and forgets coroutines, loads and loaded resources.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Engine.roots.ToArray()) Engine.DestroyTree(go);
            Engine.routines.Clear();
            SceneManager.Clear();
            Resources.Clear();
            EventSystems.EventSystem.current = null;
            Application.quitRequested = false;
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>The scripts import this namespace without using anything in it.</summary>
    internal static class NamespaceHolder { }
}
