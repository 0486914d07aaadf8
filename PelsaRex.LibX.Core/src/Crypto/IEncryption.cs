/*
 * Byte-array encryption contract with matching Encrypt and Decrypt operations.
 */
namespace PelsaRex.LibX.Core.Crypto;

public interface IEncryption
{
    byte[] Encrypt(byte[] data);
    byte[] Decrypt(byte[] data);
}
