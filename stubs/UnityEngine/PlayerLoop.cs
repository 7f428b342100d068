// Stand-in for the Unity engine: the player loop (one frame step for a host), Time, Screen and Debug.
using System;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        // One frame: Time advances, then Start (where due), coroutine steps, Update and LateUpdate.
        // Behaviours created during the frame join on the next one.
        public static void RunFrame(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);
            var behaviours = MonoBehaviour.Live.ToArray();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.IsRunning && !behaviour.m_Started)
                {
                    behaviour.m_Started = true;
                    behaviour.Send(MonoBehaviour.Message.Start);
                }
            }
            MonoBehaviour.StepCoroutines();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.IsRunning && behaviour.m_Started)
                {
                    behaviour.Send(MonoBehaviour.Message.Update);
                }
            }
            foreach (var behaviour in behaviours)
            {
                if (behaviour.IsRunning && behaviour.m_Started)
                {
                    behaviour.Send(MonoBehaviour.Message.LateUpdate);
                }
            }
        }

        // Destroys every live GameObject (with OnDisable/OnDestroy). Time keeps running, as it does
        // across scene loads.
        public static void Reset()
        {
            for (int pass = 0; pass < 8 && GameObject.Live.Count > 0; pass++)
            {
                foreach (var gameObject in GameObject.Live.ToArray())
                {
                    if (!gameObject.m_Destroyed && gameObject.transform.parent is null)
                    {
                        Object.Destroy(gameObject);
                    }
                }
            }
            GameObject.Live.Clear();
            MonoBehaviour.ResetAll();
        }
    }

    public static class Time
    {
        private static double s_time;
        private static double s_unscaledTime;

        public static float time => (float)s_time;

        public static float unscaledTime => (float)s_unscaledTime;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static int frameCount { get; private set; }

        internal static void Advance(float deltaSeconds)
        {
            frameCount++;
            deltaTime = deltaSeconds;
            unscaledDeltaTime = deltaSeconds;
            s_time += deltaSeconds;
            s_unscaledTime += deltaSeconds;
        }
    }

    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        internal static void LogException(Exception exception, string where) =>
            Console.Error.WriteLine($"Exception in {where}: {exception}");
    }
}
