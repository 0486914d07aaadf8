/*
 * Registers options of a type so they can be rebuilt on demand. A custom IOptionsFactory supplies
 * the values, and a change-token source registered alongside it lets code signal that they should
 * be rebuilt. The public overloads differ only in how the factory is given: as a ready instance,
 * as a type the container constructs, or as a callback run with the service provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;

namespace PelsaRex.LibX.Core.Option;

/// <summary>
/// 動態參數服務注入的Extensions
/// <remarks>
/// 此Class會動態插接代用版本的 IOptions (Singleton)，可依需求產生與Reload
/// </remarks>
/// </summary>
public static class DynamicOptionsExtensions
{
    private static IServiceCollection AddDynamicOptions<TOptions>(this IServiceCollection services)
            where TOptions : class
    {
        // AddOptions adds the standard options services only when they are absent.
        services.AddOptions();

        // One instance is registered under both interfaces, so the changer that callers receive is
        // the same object the options system asks for change tokens.
        var tokenSource = new DynamicOptionsChangeTokenSource<TOptions>();
        services.AddSingleton<IDynamicOptionsChanger<TOptions>>(tokenSource);
        services.AddSingleton<IOptionsChangeTokenSource<TOptions>>(tokenSource);
        return services;
    }

    /// <summary>
    /// 註冊動態參數
    /// </summary>
    /// <typeparam name="TOptions">動態參數物件類別</typeparam>
    /// <typeparam name="TFactory">參數建構工廠</typeparam>
    /// <param name="services">DI 服務</param>
    /// <param name="factory">參數建構工廠實體</param>
    /// <returns>DI服務本身</returns>
    public static IServiceCollection AddDynamicOptions<TOptions, TFactory>(this IServiceCollection services, TFactory factory)
        where TOptions : class
        where TFactory : class, IOptionsFactory<TOptions>
    {
        services.AddDynamicOptions<TOptions>();
        // A closed registration for TOptions is resolved in place of the open-generic default
        // factory.
        services.AddSingleton<IOptionsFactory<TOptions>>(factory);
        return services;
    }

    /// <summary>
    /// 註冊動態參數
    /// </summary>
    /// <typeparam name="TOptions">動態參數物件類別</typeparam>
    /// <typeparam name="TFactory">參數建構工廠</typeparam>
    /// <param name="services">DI 服務</param>
    /// <returns>DI服務本身</returns>
    public static IServiceCollection AddDynamicOptions<TOptions, TFactory>(this IServiceCollection services)
        where TOptions : class
        where TFactory : class, IOptionsFactory<TOptions>
    {
        services.AddDynamicOptions<TOptions>();
        services.AddSingleton<IOptionsFactory<TOptions>, TFactory>();

        return services;
    }

    /// <summary>
    /// 註冊動態參數
    /// </summary>
    /// <typeparam name="TOptions">動態參數物件類別</typeparam>
    /// <typeparam name="TFactory">參數建構工廠</typeparam>
    /// <param name="services">DI 服務</param>
    /// <param name="creator">動態參數建構工廠</param>
    /// <returns>DI服務本身</returns>
    public static IServiceCollection AddDynamicOptions<TOptions, TFactory>(this IServiceCollection services, System.Func<System.IServiceProvider, TFactory> creator)
        where TOptions : class
        where TFactory : class, IOptionsFactory<TOptions>
    {
        services.AddDynamicOptions<TOptions>();
        // The callback runs on first resolution, and its result is kept as the singleton.
        services.AddSingleton<IOptionsFactory<TOptions>>(creator);
        return services;
    }
}
