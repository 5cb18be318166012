/*
 * Reads the server URL and access token from raw command-line arguments for the --set-settings
 * command. For example, arguments "--set-settings -u X -t Y" set ServerUrl to X and AccessToken to
 * Y.
 */
using System;
using System.Linq;
using Utilities.Common.Extensions;

namespace AI.Cli.Shell
{
    static class SetSettingsCommandParameters
    {
        public static string ServerUrl { get; set; }
        public static string AccessToken { get; set; }

        public static void Load(string[] args)
        {
            if (args == null || !args.Any())
            {
                return;
            }

            // A flag's value is read with ++i, so the value is skipped and not examined as a flag.
            // A flag in the last position yields an empty string through GetItem.
            for (int i = 0; i < args.Length; i++)
            {
                string item = GetItem(i, args);

                // Flags are matched case-insensitively here, while CommandIsSet and
                // IsConnectionSettingsSet compare exact lowercase strings.
                if (item.Equals("-u", StringComparison.OrdinalIgnoreCase))
                {
                    ServerUrl = GetItem(++i, args);
                    continue;
                }

                if (item.Equals("-t", StringComparison.OrdinalIgnoreCase))
                {
                    AccessToken = GetItem(++i, args);
                }
            }
        }

        public static bool CommandIsSet(string[] args)
        {
            if (args.IsNullOrEmpty())
            {
                return false;
            }

            return args.Any(x => x == "--set-settings");
        }

        public static bool IsConnectionSettingsSet(string[] args)
        {
            if (args.IsNullOrEmpty())
            {
                return false;
            }

            return args.Any(x => x == "-t") && args.Any(x => x == "-u");
        }

        private static string GetItem(int index, string[] array)
        {
            return array.Length > index ? array[index] : string.Empty;
        }
    }
}
