// Stand-in for the game's ZInput (only the button reset the callers use).
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    // Button name -> frame it was last reset in.
    private static readonly Dictionary<string, int> s_resetFrames = new Dictionary<string, int>();

    public static void ResetButtonStatus(string name)
    {
        s_resetFrames[name] = Time.frameCount;
    }

    // Stand-in only: whether the button was reset during this frame.
    public static bool WasResetThisFrame(string name)
    {
        return s_resetFrames.TryGetValue(name, out int frame) && frame == Time.frameCount;
    }
}
