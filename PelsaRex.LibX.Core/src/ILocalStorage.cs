/*
 * Stores and reads reference-type values under string keys.
 */
namespace PelsaRex.LibX.Core;

public interface ILocalStorage
{
    T? ReadValue<T>(string key) where T : class;

    void WriteValue<T>(string key, T value) where T : class;
}
