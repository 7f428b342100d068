// Stand-in for the game's Piece (a built object and its creator) and TombStone (a marker).
using UnityEngine;

public class Piece : MonoBehaviour
{
    public string m_name = string.Empty;

    // Kept here until the object has a valid ZDO, then kept in the ZDO.
    private long m_creator;

    private void Awake()
    {
        ZNetView nview = GetComponent<ZNetView>();
        if (m_creator != 0L && nview != null && nview.IsValid() && nview.GetZDO().GetLong(ZDOVars.s_creator) == 0L)
        {
            nview.GetZDO().Set(ZDOVars.s_creator, m_creator);
        }
    }

    public long GetCreator()
    {
        ZNetView nview = GetComponent<ZNetView>();
        if (nview != null && nview.IsValid())
        {
            return nview.GetZDO().GetLong(ZDOVars.s_creator, m_creator);
        }
        return m_creator;
    }

    public void SetCreator(long uid)
    {
        m_creator = uid;
        ZNetView nview = GetComponent<ZNetView>();
        if (nview != null && nview.IsValid())
        {
            nview.GetZDO().Set(ZDOVars.s_creator, uid);
        }
    }
}

public class TombStone : MonoBehaviour
{
}
