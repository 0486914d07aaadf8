/*
 * Registers NReco file logger providers, either on a logging builder's service collection or
 * directly on a logger factory. The settings come from a file name with an append flag or an
 * options callback, or are read from configuration. Builder overloads that take a file name
 * register a singleton factory, so the provider is created when the container first resolves it,
 * while factory overloads create it at once. Each call adds another provider rather than replacing
 * one, so calling twice registers two providers. The configuration overloads go through
 * CreateFromConfiguration and register nothing when no Path is set.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using NReco.Logging.File;

namespace PelsaRex.LibX.Core.Logging;

/// <summary>
/// Extension methods for the <see cref="ILoggerFactory"/> class.
/// </summary>
public static class FileLoggerExtensions
{
    /// <summary>
    /// Adds a file logger to the logging builder.
    /// </summary>
    /// <param name="builder">The <see cref="ILoggingBuilder"/> to use.</param>
    /// <returns><paramref name="builder"/></returns>
    public static ILoggingBuilder AddFile(this ILoggingBuilder builder, string fileName, bool append = true)
    {
        builder.Services.Add(ServiceDescriptor.Singleton<ILoggerProvider, FileLoggerProvider>(srvPrv => new FileLoggerProvider(fileName, append)));
        return builder;
    }

    public static ILoggingBuilder AddFile(this ILoggingBuilder builder, string fileName, Action<FileLoggerOptions> configure)
    {
        builder.Services.Add(ServiceDescriptor.Singleton<ILoggerProvider, FileLoggerProvider>(srvPrv =>
        {
            FileLoggerOptions config = new();
            configure.Invoke(config);
            return new FileLoggerProvider(fileName, config);
        }));
        return builder;
    }

    public static ILoggingBuilder AddFile(this ILoggingBuilder builder, IConfiguration configuration, Action<FileLoggerOptions>? configure = null)
    {
        FileLoggerProvider? fileLoggerPrv = CreateFromConfiguration(configuration, configure);
        if (fileLoggerPrv != null)
        {
            // The provider is already built; the factory just returns that instance.
            builder.Services.AddSingleton<ILoggerProvider, FileLoggerProvider>(srvPrv => fileLoggerPrv);
        }

        return builder;
    }

    /// <summary>
    /// Adds a file logger to the factory.
    /// </summary>
    /// <param name="factory">The <see cref="ILoggerFactory"/> to use.</param>
    /// <returns><paramref name="factory"/></returns>
    public static ILoggerFactory AddFile(this ILoggerFactory factory, string fileName, bool append = true)
    {
        factory.AddProvider(new FileLoggerProvider(fileName, append));
        return factory;
    }

    public static ILoggerFactory AddFile(this ILoggerFactory factory, string fileName, Action<FileLoggerOptions> configure)
    {
        FileLoggerOptions config = new();
        configure.Invoke(config);
        factory.AddProvider(new FileLoggerProvider(fileName, config));
        return factory;
    }

    public static ILoggerFactory AddFile(this ILoggerFactory factory, IConfiguration configuration, Action<FileLoggerOptions>? configure = null)
    {
        FileLoggerProvider? fileLoggerPrv = CreateFromConfiguration(configuration, configure);
        if (fileLoggerPrv == null) return factory;
        factory.AddProvider(fileLoggerPrv);
        return factory;
    }

    private static FileLoggerProvider? CreateFromConfiguration(IConfiguration configuration, Action<FileLoggerOptions>? configure)
    {
        FileLoggerConfig fileConfig = new FileLoggerConfig();
        var configSection = configuration.GetSection("File");
        // Settings come from a "File" section when one exists, else from the given section itself,
        // for example "File:Path" or a top-level "Path".
        if (!configSection.Exists())
        {
            ConfigurationBinder.Bind(configuration, fileConfig);
        }
        else
        {
            ConfigurationBinder.Bind(configSection, fileConfig);
        }

        FileLoggerOptions config = new() { Append = fileConfig.Append, MinLevel = fileConfig.MinLevel, FileSizeLimitBytes = fileConfig.FileSizeLimitBytes, MaxRollingFiles = fileConfig.MaxRollingFiles };
        // The callback runs after binding, so its values override the configured ones.
        if (configure != null) configure.Invoke(config);

        // Path becomes the file name rather than an option; a null or empty Path means no
        // provider.
        return string.IsNullOrEmpty(fileConfig.Path) ? null : new FileLoggerProvider(fileConfig.Path, config);
    }
}
