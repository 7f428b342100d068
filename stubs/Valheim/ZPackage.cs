// Stand-in for the game's ZPackage (a binary message buffer).
using System.IO;

/// <summary>
/// Writer and reader share one stream position; the byte[] constructor copies data in and rewinds
/// so reads start at zero.
/// </summary>
public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data)
        : this()
    {
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
    }

    public void Write(int value)
    {
        m_writer.Write(value);
    }

    public void Write(long value)
    {
        m_writer.Write(value);
    }

    public void Write(bool value)
    {
        m_writer.Write(value);
    }

    public void Write(string value)
    {
        m_writer.Write(value);
    }

    public int ReadInt()
    {
        return m_reader.ReadInt32();
    }

    public long ReadLong()
    {
        return m_reader.ReadInt64();
    }

    public bool ReadBool()
    {
        return m_reader.ReadBoolean();
    }

    public string ReadString()
    {
        return m_reader.ReadString();
    }

    public int GetPos()
    {
        return (int)m_stream.Position;
    }

    public int Size()
    {
        return (int)m_stream.Length;
    }

    public byte[] GetArray()
    {
        return m_stream.ToArray();
    }
}
