// Stand-in for the game's MessageHud (on-screen messages, printed to the console here).
using System;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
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

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool notifyPlayer = false, bool showText = false)
    {
        string shown = Localization.instance.Localize(text);
        if (amount > 1)
        {
            shown += " x" + amount;
        }
        Console.Out.WriteLine("[Message " + type + "] " + shown);
    }
}
