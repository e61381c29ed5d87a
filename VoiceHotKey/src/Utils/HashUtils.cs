using System.Security.Cryptography;

namespace VoiceHotKey.Utils;

public static class HashUtils
{
    /// <summary>
    /// The SHA-256 of the file's content, in lower-case hex.
    /// </summary>
    public static string GetHashFromFile(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }
}
