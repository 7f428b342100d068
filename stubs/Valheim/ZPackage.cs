// Stand-in for the game's ZPackage (a binary message buffer).
using System.IO;
using UnityEngine;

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
        Load(data);
    }

    public void Load(byte[] data)
    {
        Clear();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
    }

    public void Clear()
    {
        m_writer.Flush();
        m_stream.SetLength(0);
        m_stream.Position = 0;
    }

    public void Write(int value)
    {
        m_writer.Write(value);
    }

    public void Write(uint value)
    {
        m_writer.Write(value);
    }

    public void Write(long value)
    {
        m_writer.Write(value);
    }

    public void Write(float value)
    {
        m_writer.Write(value);
    }

    public void Write(bool value)
    {
        m_writer.Write(value);
    }

    public void Write(string value)
    {
        m_writer.Write(value ?? string.Empty);
    }

    public void Write(byte[] array)
    {
        m_writer.Write(array.Length);
        m_writer.Write(array);
    }

    public void Write(ZDOID id)
    {
        m_writer.Write(id.UserID);
        m_writer.Write(id.ID);
    }

    public void Write(Vector3 v)
    {
        m_writer.Write(v.x);
        m_writer.Write(v.y);
        m_writer.Write(v.z);
    }

    public void Write(ZPackage package)
    {
        Write(package.GetArray());
    }

    public int ReadInt()
    {
        return m_reader.ReadInt32();
    }

    public uint ReadUInt()
    {
        return m_reader.ReadUInt32();
    }

    public long ReadLong()
    {
        return m_reader.ReadInt64();
    }

    public float ReadSingle()
    {
        return m_reader.ReadSingle();
    }

    public bool ReadBool()
    {
        return m_reader.ReadBoolean();
    }

    public string ReadString()
    {
        return m_reader.ReadString();
    }

    public byte[] ReadByteArray()
    {
        int length = m_reader.ReadInt32();
        return m_reader.ReadBytes(length);
    }

    public ZDOID ReadZDOID()
    {
        long user = m_reader.ReadInt64();
        uint id = m_reader.ReadUInt32();
        return new ZDOID(user, id);
    }

    public Vector3 ReadVector3()
    {
        float x = m_reader.ReadSingle();
        float y = m_reader.ReadSingle();
        float z = m_reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public ZPackage ReadPackage()
    {
        return new ZPackage(ReadByteArray());
    }

    public int GetPos()
    {
        m_writer.Flush();
        return (int)m_stream.Position;
    }

    public void SetPos(int pos)
    {
        m_writer.Flush();
        m_stream.Position = pos;
    }

    public int Size()
    {
        m_writer.Flush();
        return (int)m_stream.Length;
    }

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }
}
