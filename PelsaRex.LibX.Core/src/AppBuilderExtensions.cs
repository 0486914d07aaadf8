/*
 * Registers the login services with dependency injection. The login system, the business logger
 * and the scope accessor provider are registered as singletons. The user scope accessor is
 * registered either per scope or as one shared instance, depending on userScoped.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// for asp.net core app
    /// </summary>
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// AddLoginSystem
        /// </summary>
        public static IServiceCollection AddLoginSystem<TSystem, TScopeProvider>(this IServiceCollection services, bool userScoped)
            where TSystem : class, ILoginSystem
            where TScopeProvider : class, IScopeAccessorProvider<ILoginUser>
        {
            services.AddSingleton<ILoginSystem, TSystem>();
            services.AddSingleton<ILoginBizLogger, LoginBizLogAgent>();
            services.AddSingleton<IScopeAccessorProvider<ILoginUser>, TScopeProvider>();

            // True gives each DI scope, such as a web request, its own accessor; false shares one
            // accessor across the app.
            if (userScoped)
                services.AddScoped<IScopeAccessor<ILoginUser>, ScopeAccessor<ILoginUser>>();
            else
                services.AddSingleton<IScopeAccessor<ILoginUser>, ScopeAccessor<ILoginUser>>();

            return services;
        }
    }
}
