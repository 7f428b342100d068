// Stand-in for the game's Player (the local player: id and messages).
using UnityEngine;

public class Player : MonoBehaviour
{
    // Set by the host.
    public static Player m_localPlayer;
    public long m_playerID;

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

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(type, msg, 0, null, false, false);
        }
    }
}
