/*
 * Packs a Vector3 into three 16-bit integers by mapping each axis from a caller-given min..max
 * range onto 0..32767, and writes or reads them through Mirror's NetworkWriter and NetworkReader.
 * The constructor and Decompress must get the same range, and Serialize and Deserialize must keep
 * the x, y, z order.
 */
using Mirror;
using UnityEngine;
public struct CompressedVector3
{
    public short x, y, z; // Quantized değerler (2 byte per axis)
    public CompressedVector3(Vector3 original, float minRange, float maxRange)
    {
        this.x = CompressFloat(original.x, minRange, maxRange);
        this.y = CompressFloat(original.y, minRange, maxRange);
        this.z = CompressFloat(original.z, minRange, maxRange);
    }

    public Vector3 Decompress(float minRange, float maxRange)
    {
        return new Vector3(
            DecompressFloat(this.x, minRange, maxRange),
            DecompressFloat(this.y, minRange, maxRange),
            DecompressFloat(this.z, minRange, maxRange)
        );
    }

    private static short CompressFloat(float value, float min, float max)
    {
        // The cast truncates toward zero. For example, with min -100 and max 100, a value of 0
        // gives 0.5 * 32767 = 16383.5, which is stored as 16383.
        return (short)((value - min) / (max - min) * 32767f);
    }

    private static float DecompressFloat(short value, float min, float max)
    {
        // This reverses CompressFloat. For example, 16383 / 32767 * 200 - 100 is about -0.003, so
        // a round trip loses less than one step of (max - min) / 32767.
        return (value / 32767f) * (max - min) + min;
    }
    public  void Serialize(NetworkWriter writer)
    {
        writer.WriteShort(x);
        writer.WriteShort(y);
        writer.WriteShort(z);
    }
    public  void Deserialize(NetworkReader reader)
    {
        x = reader.ReadShort();
        y = reader.ReadShort();
        z = reader.ReadShort();
    }
}
