// Stand-in for Unity (UnityEngine): input, time, application and debug output. The player program sets the
// input and the frame time of each frame, and reads whether Quit was called.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode { Escape, Q, E, W, S, Alpha1, Alpha2, Alpha3 }

    public static class Input
    {
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        public static readonly bool[] mouseButtonsDown = new bool[3];
        public static readonly bool[] mouseButtonsUp = new bool[3];

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return mouseButtonsDown[button]; }
        public static bool GetMouseButtonUp(int button) { return mouseButtonsUp[button]; }
    }

    public static class Time
    {
        public static float deltaTime { get; set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        // As in the Unity editor run in a project folder.
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/'); } }

        public static bool quitRequested { get; set; }

        public static void Quit() { quitRequested = true; }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }
}
