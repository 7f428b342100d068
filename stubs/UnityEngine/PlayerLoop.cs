// Stand-in for the Unity engine: the player loop (one frame step for a host), Time and Screen.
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
                if (behaviour.m_Enabled && !behaviour.m_Started)
                {
                    behaviour.m_Started = true;
                    behaviour.Send("Start");
                }
            }
            MonoBehaviour.StepCoroutines();
            foreach (var message in new[] { "Update", "LateUpdate" })
            {
                foreach (var behaviour in behaviours)
                {
                    if (behaviour.m_Enabled && behaviour.m_Started)
                    {
                        behaviour.Send(message);
                    }
                }
            }
        }

        // Destroys every live GameObject (with OnDisable/OnDestroy). Time keeps running, as it does
        // across scene loads.
        public static void Reset()
        {
            foreach (var gameObject in GameObject.Live.ToArray())
            {
                if (gameObject.transform.parent is null)
                {
                    Object.Destroy(gameObject);
                }
            }
            GameObject.Live.Clear();
            MonoBehaviour.Live.Clear();
            MonoBehaviour.Routines.Clear();
        }
    }

    public static class Time
    {
        private static double s_unscaledTime;

        public static float unscaledTime => (float)s_unscaledTime;

        public static int frameCount { get; private set; }

        internal static void Advance(float deltaSeconds)
        {
            frameCount++;
            s_unscaledTime += deltaSeconds;
        }
    }

    public static class Screen
    {
        public static int width => 1920;
    }
}
