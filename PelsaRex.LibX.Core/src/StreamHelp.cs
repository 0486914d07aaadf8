/*
 * Copies a stream from its current position to the end into memory and returns the bytes.
 */
namespace PelsaRex.LibX.Core
{
    public static class StreamHelp
    {
        public static async Task<byte[]> ReadToEndAsync(this Stream stream)
        {

            using (var ms = new MemoryStream())
            {
                await stream.CopyToAsync(ms).ConfigureAwait(false);
                return ms.ToArray();
            }

        }

    }
}
