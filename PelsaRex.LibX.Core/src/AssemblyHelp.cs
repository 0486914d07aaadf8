/*
 * Finds the app's entry assembly once, lazily, and reads an assembly's title attribute.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// AssemblyHelp
    /// </summary>
    public static class AssemblyHelp
    {
        /// <summary>
        /// EntryAssembly
        /// </summary>
        public static readonly Lazy<Assembly?> EntryAssembly = new(() =>
        {
            // When GetEntryAssembly returns null, the first loaded assembly that has an entry
            // point is used; the result stays null if none has one.
            var result = Assembly.GetEntryAssembly();
            result ??= AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.EntryPoint != null);

            return result;
        });

        /// <summary>
        /// assembly AssemblyTitle
        /// </summary>
        public static string? GetTitle(this Assembly assembly) =>
            assembly.GetCustomAttributes<AssemblyTitleAttribute>().SingleOrDefault()?.Title;
    }
}
