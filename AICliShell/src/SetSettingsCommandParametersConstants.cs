namespace AI.Cli.Shell
{
	/// <summary>
	/// Command-line switches for storing server connection settings.
	/// </summary>
	internal static class SetSettingsCommandParametersConstants
	{
		public const string SetSettings = "--set-settings";
		public const string ServerUri = "-u";
		public const string AccessToken = "-t";
	}
}
