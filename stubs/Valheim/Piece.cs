// Stand-in for the game's Piece (a built object and its creator) and TombStone (a marker).
using UnityEngine;

public class Piece : MonoBehaviour
{
    internal long m_creator;

    public void SetCreator(long uid)
    {
        m_creator = uid;
    }
}

public class TombStone : MonoBehaviour
{
}
