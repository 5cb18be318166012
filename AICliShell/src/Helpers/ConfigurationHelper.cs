using System;
using System.IO;
using AI.Common.Exceptions;
using AI.Common.Options;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using Messages.Exceptions;

namespace AI.Cli.Shell.Helpers
{
    /// <summary>
    /// Settings come from appSettings.json beside the binary, then the user file, then environment
    /// variables, later sources overriding earlier ones.
    /// </summary>
    public static class ConfigurationHelper
    {
        private const string SettingsFileName = "appSettings.json";
        private const string SettingsUserFileName = "appSettings.user.json";

        internal static IConfigurationRoot GetConfiguration()
        {
            IConfigurationBuilder builder = new ConfigurationBuilder()
                .SetBasePath(GetBaseConfigFolder())
                .AddJsonFile(SettingsFileName, true, true)
                .AddJsonFile(Path.Combine(GetUserConfigFolder(), SettingsUserFileName), true, true)
                .AddEnvironmentVariables();
            return builder.Build();
        }
        /// <summary>
        /// Replaces one top-level key in the user settings file and keeps the others; null
        /// properties are left out, so they fall back to the lower sources.
        /// </summary>
        public static void SetUserAppSettingValue(string key, object objectValue, string appSettingsJsonFilePath = null)
        {
            var configFolder = GetUserConfigFolder();
            if (appSettingsJsonFilePath == null)
            {
                appSettingsJsonFilePath = Path.Combine(configFolder, SettingsUserFileName);
            }

            var configDir = Path.GetDirectoryName(appSettingsJsonFilePath);
            if (!Directory.Exists(configDir))
                Directory.CreateDirectory(configDir);

            var json = File.Exists(appSettingsJsonFilePath) ? File.ReadAllText(appSettingsJsonFilePath) : "{ }";
            // An empty file deserializes to null, so a fresh object is used instead.
            dynamic config = JsonConvert.DeserializeObject<JObject>(json) ?? new JObject();

            config[key] = JObject.Parse(JsonConvert.SerializeObject(objectValue, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            }));

            File.WriteAllText(appSettingsJsonFilePath, JsonConvert.SerializeObject(config, Formatting.Indented));
        }
        public static IConfigurationSection GetLogSection(IConfigurationRoot conf)
        {
            return conf.GetSection("Logging");
        }

        /// <summary>
        /// Requires a non-empty, absolute URI and a token that is not blank.
        /// </summary>
        public static void ValidateConnectSettings(ServerConnectSettings settings)
        {
            if (string.IsNullOrEmpty(settings.EnterpriseApiUri))
            {
                throw new InvalidServerUriException();
            }
            try
            {
                // The Uri constructor throws for relative or malformed strings, which is turned
                // into the domain exception.
                var _ = new Uri(settings.EnterpriseApiUri);
            }
            catch
            {
                throw new InvalidServerUriException();
            }

            if (string.IsNullOrWhiteSpace(settings.AccessToken))
            {
                throw new InvalidAccessTokenException();
            }
        }

        private static string GetBaseConfigFolder()
        {
            return AppContext.BaseDirectory;
        }

        /// <summary>
        /// On Linux user settings live in $HOME/aisa; elsewhere they share the application folder.
        /// </summary>
        private static string GetUserConfigFolder()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return AppContext.BaseDirectory;
            }

            return Path.Combine(Environment.GetEnvironmentVariable("HOME"), "aisa");
        }

        public static string GetConnectSettingsAsString()
        {
            var configuration = GetConfiguration();
            var serverOptions = new ServerConnectSettings();
            configuration.GetSection("ServerConnectSettings").Bind(serverOptions);
            return JsonConvert.SerializeObject(serverOptions);
        }
    }
}
