/*
 * Global settable service provider slot, plus a Keys enum naming a Root entry.
 */
using IServiceProvider = System.IServiceProvider;

namespace PelsaRex.LibX.Core
{
    public static class ServiceProvider
    {
        public static IServiceProvider Default { get; set; }

        public enum Keys
        {
            Root,
        }
    }
}
