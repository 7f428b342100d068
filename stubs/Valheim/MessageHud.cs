// Stand-in for the game's MessageHud (on-screen messages, printed to the console here).
using System;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        Center
    }

    public static MessageHud instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Only prints; amount, icon and both flags are ignored.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount, Sprite icon, bool notifyPlayer, bool showText)
    {
        Console.WriteLine("[Message " + type + "] " + Localization.instance.Localize(text));
    }
}
