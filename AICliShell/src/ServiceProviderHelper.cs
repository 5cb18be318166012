/*
 * Builds the dependency injection container from application configuration. It binds server
 * connection settings and registers version services and the JWT token reader. When asked to, it
 * also adds the scan infrastructure: a singleton ApiClientFacade initialized with the token reader
 * and settings, a transient ScanProcessor and a localization service. It finishes by adding
 * logging routed to NLog.
 */
using System;
using AI.Cli.Shell.Helpers;
using AI.Cli.Shell.Services;
using AI.Common.BaseScanAgent;
using AI.Common.Interfaces;
using AI.Common.Options;
using AI.Enterprise.Security.Jwt;
using AI.Localization;
using Logger.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog.Extensions.Logging;

namespace AI.Cli.Shell
{
    static class ServiceProviderHelper
    {
        internal static IServiceProvider BuildDi(bool needInitScanInfrastructure = true)
        {
            var services= new ServiceCollection();
            var conf = ConfigurationHelper.GetConfiguration();
            ConfigureServices(services, conf, needInitScanInfrastructure);

            ConfigureLog(services, conf);

            return services.BuildServiceProvider();
        }

        private static void ConfigureServices(ServiceCollection services, IConfiguration conf, bool needInitScanInfrastructure)
        {
            services.Configure<ServerConnectSettings>(conf.GetSection(nameof(ServerConnectSettings)));

            services.AddTransient<IVersionProvider, VersionProvider>();
            services.AddTransient<IVersionCheckService, VersionCheckService>();

            //token handling for api client
            services.AddSingleton<ITokenReader, AI.Enterprise.Security.Jwt.TokenReader>();

            // When false, the facade, ScanProcessor and localization are not registered, so only
            // the version and token services can be resolved.
            if (needInitScanInfrastructure)
            {
                // The factory runs on first resolution, and the same initialized facade is
                // returned after that.
                services.AddSingleton(f =>
                {
                    var client = new ApiClientFacade();
                    client.Init(f.GetService<ITokenReader>(), f.GetService<IOptions<ServerConnectSettings>>().Value);
                    return client;
                });

                services.AddTransient<ScanProcessor>();

                services.AddTransient<ILocalizationService>(
                    f =>
                    {
                        return new LocalizationService(null, null);
                    });
            }
        }

        private static void ConfigureLog(ServiceCollection services, IConfigurationRoot conf)
        {
            services.AddSingleton<ILoggerFactory, LoggerFactory>();
            services.AddSingleton(typeof(ILogger<>), typeof(Logger<>));
            services.AddLogging(builder =>
            {
                // Trace is the lowest level, so every message reaches the providers and the NLog
                // configuration decides what is written.
                builder.SetMinimumLevel(LogLevel.Trace);
            });

            services.AddLogging(builder => builder.AddNLog(conf));
        }
    }
}
