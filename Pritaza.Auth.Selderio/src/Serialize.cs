using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace Pritaza.Auth.Selderio
{
/// <summary>
/// Turns a [Serializable] object into Base64 text that PlayerPrefs can hold, and back; with compress
/// the bytes are GZip-compressed in between.
/// </summary>
public static class Serialize
{
    public static string Encode(object data, bool compress)
    {
        MemoryStream buffer = new MemoryStream();
        using (Stream output = compress ? new GZipStream(buffer, CompressionMode.Compress) : (Stream)buffer)
        {
            new BinaryFormatter().Serialize(output, data);
        }
        return Convert.ToBase64String(buffer.ToArray());
    }

    public static object Decode(string text, bool compress)
    {
        Stream buffer = new MemoryStream(Convert.FromBase64String(text));
        using (Stream input = compress ? new GZipStream(buffer, CompressionMode.Decompress) : buffer)
        {
            return new BinaryFormatter().Deserialize(input);
        }
    }
}
}
