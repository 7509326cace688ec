// The stand-in's own frame loop (Unity has no public one): the start program and tests drive frames through it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Entry point of the Unity stand-in: runs frames the way the Unity player does
    /// (scene loads, input, Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame, pending destroys).
    /// Every frame advances Time by a fixed 1/60 s.
    /// </summary>
    public static class EngineLoop
    {
        struct PendingDestroy
        {
            public Object Target;
            public float At;
        }

        static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        static bool quitRequested;
        static bool inStep;
        static bool focusSent;

        /// <summary>Raised by Reset so other parts of the stand-in can drop their static state.</summary>
        internal static event Action Resetting;

        /// <summary>False once Application.Quit has been called.</summary>
        public static bool Running { get; private set; } = true;

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            inStep = true;
            try { Frame(); }
            finally { inStep = false; }
            if (quitRequested) FinishQuit();
        }

        static void Frame()
        {
            SceneManagement.SceneManager.ProcessPendingLoads();
            Time.NextFrame();
            Input.NextFrame();
            if (!focusSent)
            {
                focusSent = true;
                foreach (MonoBehaviour mb in ObjectModel.behaviours.ToArray())
                {
                    System.Reflection.MethodInfo m = ObjectModel.FindMessage(mb.GetType(), "OnApplicationFocus", 1);
                    if (m != null && mb.awoken && mb.isActiveAndEnabled) ObjectModel.Invoke(mb, m, new object[] { true });
                }
            }
            RunStarts();
            Time.inFixedUpdate = true;
            try
            {
                while (Time.NextFixedStep())
                {
                    SendAll("FixedUpdate");
                    Coroutines.Resume(Coroutines.Phase.FixedUpdate);
                }
            }
            finally { Time.inFixedUpdate = false; }
            RunStarts();
            SendAll("Update");
            Coroutines.Resume(Coroutines.Phase.Update);
            Coroutines.TickOperations();
            RunStarts();
            SendAll("LateUpdate");
            Event.Send(() => SendAll("OnGUI"));
            ProcessDestroys();
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
        }

        /// <summary>Runs the given number of frames (stops early after Application.Quit).</summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames && Running; i++) Step();
        }

        /// <summary>Runs frames until the condition holds (checked before each frame); false if it did not within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (!Running) return false;
                Step();
            }
            return condition();
        }

        /// <summary>Destroys every scene object and resets Time, scenes and the stand-in's static state, so a run starts clean.
        /// Loaded prefab assets stay, as assets do for the whole process.</summary>
        public static void Reset()
        {
            ObjectModel.clearing = true;
            try
            {
                for (int pass = 0; pass < 3 && ObjectModel.gameObjects.Count > 0; pass++)
                    foreach (GameObject go in ObjectModel.AllGameObjects())
                        if (go && go.transform.parent == null && !Resources.IsAssetHolder(go)) ObjectModel.DestroyNow(go);
            }
            finally { ObjectModel.clearing = false; }
            ObjectModel.gameObjects.Clear();
            ObjectModel.behaviours.Clear();
            destroys.Clear();
            Coroutines.Clear();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            PlayerPrefs.Reset();
            Input.Reset();
            Resources.Reset();
            Resetting?.Invoke();
            quitRequested = false;
            inStep = false;
            focusSent = false;
            Running = true;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new PendingDestroy { Target = obj, At = Time.time + delay });
        }

        // Application.Quit: the loop stops; OnApplicationQuit is sent at the end of the current frame (or now, between frames).
        internal static void RequestQuit()
        {
            if (!Running) return;
            Running = false;
            quitRequested = true;
            if (!inStep) FinishQuit();
        }

        static void FinishQuit()
        {
            quitRequested = false;
            SendAll("OnApplicationQuit", false);
        }

        static void ProcessDestroys()
        {
            if (destroys.Count == 0) return;
            List<PendingDestroy> due = destroys.FindAll(d => d.At <= Time.time);
            destroys.RemoveAll(d => d.At <= Time.time);
            foreach (PendingDestroy d in due) ObjectModel.DestroyNow(d.Target);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in ObjectModel.behaviours.ToArray())
            {
                if (mb.started || !mb.awoken || !mb.isActiveAndEnabled || DestroyedThisFrame(mb)) continue;
                mb.started = true;
                ObjectModel.Send(mb, "Start");
            }
        }

        // A behaviour whose object (or a parent of it) is to be destroyed at the end of this frame gets no Start.
        static bool DestroyedThisFrame(MonoBehaviour mb)
        {
            foreach (PendingDestroy d in destroys)
            {
                if (d.At > Time.time) continue;
                if (d.Target == mb) return true;
                if (d.Target is GameObject go)
                    for (Transform t = mb.transform; t != null; t = t.parent)
                        if (t.gameObject == go) return true;
            }
            return false;
        }

        static void SendAll(string message) { SendAll(message, true); }

        static void SendAll(string message, bool onlyActive)
        {
            foreach (MonoBehaviour mb in ObjectModel.behaviours.ToArray())
            {
                System.Reflection.MethodInfo m = ObjectModel.FindMessage(mb.GetType(), message);
                if (m == null || mb.destroyed || !mb.awoken || (onlyActive && (!mb.started || !mb.isActiveAndEnabled))) continue;
                ObjectModel.Invoke(mb, m, null);
            }
        }
    }
}
