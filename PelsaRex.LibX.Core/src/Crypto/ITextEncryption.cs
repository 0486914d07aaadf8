/*
 * Contracts for string encryption, salted hashing of text, and decryption that also checks an
 * expiry span.
 */
namespace PelsaRex.LibX.Core.Crypto;

public interface ITextEncryption
{
    string Encrypt(string data);
    string Decrypt(string data);
}

public interface IPinHashSalter
{
    string Hash(string data, byte[] salt);
}

public interface ITimeTextDecryptor
{
    /// <summary>
    /// Decrypt and check expired.
    /// </summary>
    string Decrypt(string data, TimeSpan expireSpan);
}
