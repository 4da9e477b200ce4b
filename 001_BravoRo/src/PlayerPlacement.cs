using System;

[Serializable()]
public struct PlayerPlacement
{
    private string m_fileName;

    /// <summary>
    /// The goalkeeper id argument is not stored; only these ids are kept.
    /// </summary>
    private int[] m_playerIds;//ids must always be in the same order for any given formation

    public PlayerPlacement(string filePath, int goalkeeperId, int[] playerIds)
    {
        m_fileName = filePath;

        // Copied element by element, so later changes to the caller's array do not reach the
        // stored ids.
        m_playerIds = new int[playerIds.Length];
        for (int i = 0; i < playerIds.Length; ++i)
        {
            m_playerIds[i] = playerIds[i];
        }
    }

    public string FileName
    {
        get { return m_fileName; }
    }
}
