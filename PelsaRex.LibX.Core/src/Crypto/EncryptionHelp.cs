using System.Security.Cryptography;

namespace PelsaRex.LibX.Core.Crypto;

public static class EncryptionHelp
{
    /// <summary>
    /// Runs the whole buffer through the transform, then disposes the transform.
    /// </summary>
    public static byte[] Transform(byte[] data, ICryptoTransform transform)
    {
        using (transform)
        {
            return transform.TransformFinalBlock(data, 0, data.Length);
        }
    }
}
