// Stand-in for the game's Player (the local player: id, name, messages).
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    // Set by the host.
    public long m_playerID = 100001L;
    public string m_playerName = "Player";

    private void Awake()
    {
        if (m_localPlayer == null)
        {
            m_localPlayer = this;
        }
    }

    private void OnDestroy()
    {
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public string GetPlayerName()
    {
        return m_playerName;
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
    }
}
