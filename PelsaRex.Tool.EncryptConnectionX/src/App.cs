/*
 * Toggles the protection of the connectionStrings section in a given .config file. If the section
 * is already protected it is decrypted, otherwise it is encrypted with the
 * DataProtectionConfigurationProvider, and the file is saved either way. RunAsync is called
 * through the Application base class. It checks the path from StartupOptions, calls
 * ToggleEncryption, prints which way the file went and returns an ErrorLevels value as the exit
 * code. A second run on the same file undoes the first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;
using System.IO;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PelsaRex.LibX.Console;
using PelsaRex.LibX.Console.Logging;


namespace PelsaRex.Tool.EncryptConnectionX
{
    /// <summary>
    /// Main program.
    /// </summary>
    /// <remarks>
    /// Constructor.
    /// </remarks>
    internal class App(
        IHostApplicationLifetime appLifetime,
        StartupOptions startup,
        ILogger<App> logger
    ) : Application(appLifetime, logger)
    {
        /// <summary>
        /// Configuration Provider name.
        /// </summary>
        private const string EncryptProviderName = "DataProtectionConfigurationProvider";

        private readonly StartupOptions StartupOption = startup;

        /// <summary>
        /// Returns true when it encrypted the section and false when it decrypted it; RunAsync uses
        /// the result only to pick its message.
        /// </summary>
        private static bool ToggleEncryption(string exeConfigName)
        {
            var fileConfig = new ExeConfigurationFileMap() { ExeConfigFilename = exeConfigName };
            // The map points the configuration system at an arbitrary file instead of the running
            // executable's own config, and ConfigurationUserLevel.None opens that file without
            // per-user overrides.
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(fileConfig, ConfigurationUserLevel.None);

            // The as-cast yields null when the section is missing or is not a
            // ConnectionStringsSection, which leads to the exception below.
            var section = configuration.GetSection("connectionStrings") as ConnectionStringsSection;
            if (section == null)
            {
                throw new Exception($"File [{exeConfigName}] connectionStrings format error.");
            }

            // If Encrypt.
            var IsEncrypt = false;
            // The current protection state decides the direction, so the tool needs no flag saying
            // whether to encrypt or decrypt.
            if (section.SectionInformation.IsProtected)
            {
                section.SectionInformation.UnprotectSection();
            }
            else
            {
                section.SectionInformation.ProtectSection(EncryptProviderName);
                IsEncrypt = true;
            }

            // Protect and Unprotect only change the in-memory section; Save writes the result back
            // to the file.
            configuration.Save();
            return IsEncrypt;
        }

        /// <summary>
        /// These values become the process exit code returned by RunAsync.
        /// </summary>
        private enum ErrorLevels
        {
            /// <summary>
            /// Success.
            /// </summary>
            Succ = 0,

            /// <summary>
            /// Not assign command line file.
            /// </summary>
            NotAssignFile = 1,

            /// <summary>
            /// Assign command file not exists.
            /// </summary>
            FileNotExist = 2
        }

        /// <summary>
        /// Application entry point.
        /// </summary>
        /// <param name="cancelToken">Cancel Token.</param>
        /// <returns>ErrorLevels.Succ</returns>
        protected override Task<int> RunAsync(CancellationToken cancelToken = default)
        {
            // Both checks run before ToggleEncryption, so a missing or nonexistent path ends with
            // code 1 or 2 and a message rather than an exception.
            if (string.IsNullOrEmpty(StartupOption.ConfigFile))
            {
                Console.WriteLine("Not provide config file.");
                return Task.FromResult((int)ErrorLevels.NotAssignFile);
            }

            if (!File.Exists(StartupOption.ConfigFile))
            {
                Console.WriteLine($"File [{StartupOption.ConfigFile}] not exist.");
                return Task.FromResult((int)ErrorLevels.FileNotExist);
            }

            if (ToggleEncryption(StartupOption.ConfigFile))
            {
                Console.WriteLine($"File [{StartupOption.ConfigFile}] Encrypt successful.");
            }
            else
            {
                Console.WriteLine($"File [{StartupOption.ConfigFile}] Decrypt successful.");
            }

            return Task.FromResult((int)ErrorLevels.Succ);
        }
    }
}
