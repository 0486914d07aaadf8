/*
 * Wraps one SymmetricAlgorithm, by default AES built from a key and IV, and exposes it as byte
 * encryption, Base64 text encryption and a two-way lookup. Text goes through UTF-8, then
 * encryption, then Base64, and comes back the same way in reverse. A forward lookup decrypts and a
 * reverse lookup encrypts, and both swallow failures. Key, IV, Mode and Padding pass straight
 * through to the algorithm, and Dispose releases it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
namespace PelsaRex.LibX.Core.Crypto;

public class SymmetricEncryption : ILookup, IEncryption, ITextEncryption, IDisposable
{
    /// <summary>
    /// The default key and IV bytes are computed once, on first use, by instances created without
    /// them.
    /// </summary>
    static readonly Lazy<byte[]> DefaultKey
        = new(() => System.Text.Encoding.Unicode.GetBytes("KEY-HERE"));

    static readonly Lazy<byte[]> DefaultInitValue
        = new(() => System.Text.Encoding.ASCII.GetBytes("IV_PLACEHOLDER16"));

    SymmetricAlgorithm Algorithm = default!;

    [MemberNotNull(nameof(Algorithm))]
    void _SymmetricEncryption(SymmetricAlgorithm algorithm)
    {
        this.Algorithm = algorithm;
    }

    public SymmetricEncryption()
        : this(default, default)
    {
    }

    public SymmetricEncryption(byte[]? key, byte[]? initValue = default)
    {
        var aes = Aes.Create();
        var k = key ?? DefaultKey.Value;
        // KeySize is the bit count of the key bytes, so 16 bytes give 128 and 32 bytes give 256;
        // AES accepts only 128, 192 or 256, and any other length throws here.
        aes.KeySize = k.Length * 8;
        aes.Key = k;
        // The IV must match the AES block size of 16 bytes, or this assignment throws.
        aes.IV = initValue ?? DefaultInitValue.Value;
        _SymmetricEncryption(aes);
    }

    public SymmetricEncryption(SymmetricAlgorithm algorithm)
    {
        _SymmetricEncryption(algorithm);
    }

    public string Encrypt(string plainText)
    {
        return Convert.ToBase64String(Encrypt(System.Text.Encoding.UTF8.GetBytes(plainText)));
    }

    public string? Decrypt(string cipherText)
    {
        byte[] result = Decrypt(Convert.FromBase64String(cipherText));
        return System.Text.Encoding.UTF8.GetString(result, 0, result.Length);
    }

    /// <summary>
    /// Only string keys are decrypted; a non-string key, bad Base64 or a failed decryption returns
    /// false with a null value.
    /// </summary>
    bool IForwardLookup.Lookup(object? key, out object? dataValue)
    {
        dataValue = default;

        if (key is null)
        {
            return false;
        }

        if (key is string cipherText)
        {
            try
            {
                dataValue = this.Decrypt(cipherText);
            }
            catch
            {
                // ignore
            }
        }

        return dataValue != null;
    }

    /// <summary>
    /// Only string values are encrypted; any other type or a failed encryption returns false with a
    /// null key.
    /// </summary>
    bool ILookup.ReverseLookup(object? dataValue, out object? key)
    {
        key = default;

        if (dataValue is null)
        {
            return false;
        }

        if (dataValue is string plainText)
        {
            try
            {
                key = this.Encrypt(plainText);
            }
            catch
            {
                // ignore
            }
        }

        return key != null;
    }

    public CipherMode Mode
    {
        get => Algorithm.Mode;
        set => Algorithm.Mode = value;
    }

    public PaddingMode Padding
    {
        get => Algorithm.Padding;
        set => Algorithm.Padding = value;
    }

    public byte[] IV
    {
        get => Algorithm.IV;
        set => Algorithm.IV = value;
    }

    public byte[] Key
    {
        get => Algorithm.Key;
        set => Algorithm.Key = value;
    }

    /// <summary>
    /// Each call creates a fresh encryptor from the current Key, IV, Mode and Padding, so changing
    /// these properties affects later calls.
    /// </summary>
    public byte[] Encrypt(byte[] data)
    {
        return EncryptionHelp.Transform(data, Algorithm.CreateEncryptor());
    }

    public byte[] Decrypt(byte[] data)
    {
        return EncryptionHelp.Transform(data, Algorithm.CreateDecryptor());
    }

    #region IDisposable

    public void Dispose()
    {
        Algorithm.Dispose();
        GC.SuppressFinalize(this);
    }

    #endregion
}
