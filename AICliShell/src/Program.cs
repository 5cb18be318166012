using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AI.Cli.Shell.Helpers;
using AI.Cli.Shell.Services;
using AI.Common;
using AI.Common.BaseScanAgent;
using AI.Common.Exceptions;
using AI.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace AI.Cli.Shell
{
	/// <summary>
	/// Entry point: runs one scan, or only stores connection settings, and reports the outcome as a
	/// process exit code printed as "Exit code:N".
	/// </summary>
	internal class Program
	{
		/// <summary>
		/// The "Global\" prefix makes the mutex machine-wide on Windows, so a second instance
		/// started from another session is refused too.
		/// </summary>
		private const string MutexName = "Global\\aic_light_mutex_instance";

		private const string VersionParameter = "--version";

		private const int ExitCodeSuccess = 0;

		private const int ExitCodeError = 1000;

		private const int ExitCodeAborted = 100;

		private const int ExitCodeAnotherAppInstanceIsRunning = -1;

		private const int ExitCodeOutdatedVersion = 27;

		private static Mutex mutex;

		private static async Task<int> Main(string[] args)
		{
			// Ctrl+C ends the process at once with exit code 100, so the mutex release and log
			// shutdown below never run on that path.
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				Console.WriteLine("Exit code:" + ExitCodeAborted);
				Environment.Exit(ExitCodeAborted);
			};

			try
			{
				int exitCode = ExitCodeError;
				bool createdNew;

				// Passing true asks for ownership at creation; createdNew is false when another
				// process already holds a mutex of this name.
				mutex = new Mutex(true, MutexName, out createdNew);

				if (!createdNew)
				{
					Console.WriteLine("Another instance already started");
					mutex.Dispose();
					exitCode = ExitCodeAnotherAppInstanceIsRunning;
					Console.WriteLine("Exit code:" + exitCode);
					return exitCode;
				}

				try
				{
					// The version query builds its container with false and exits before any
					// settings are written or the server is contacted.
					if (args.Any(x => x.Equals(VersionParameter, StringComparison.CurrentCultureIgnoreCase)))
					{
						string versionString = ServiceProviderHelper.BuildDi(false).GetRequiredService<IVersionProvider>().ClientVersion?.Version;
						Console.WriteLine(versionString);
						return ExitCodeSuccess;
					}

					// "--set-settings" only stores the settings and exits; connection arguments
					// without it are saved first and the scan then runs with them.
					if (SetSettingsCommandParameters.CommandIsSet(args))
					{
						exitCode = SetSettings(args);
					}
					else
					{
						if (SetSettingsCommandParameters.IsConnectionSettingsSet(args))
						{
							exitCode = SetSettings(args);
							if (exitCode != ExitCodeSuccess)
							{
								Console.WriteLine("Exit code:" + exitCode);
								return exitCode;
							}
						}

						ScanConsoleRunner.Prepare(args);
						IServiceProvider servicesProvider = ServiceProviderHelper.BuildDi(true);
						IVersionCheckService versionCheckService = servicesProvider.GetRequiredService<IVersionCheckService>();

						// An outdated version stops the run with exit code 27 before any scan work
						// starts.
						if (!await versionCheckService.CurrentVersionIsActual(CancellationToken.None))
						{
							Console.WriteLine("Version is outdated. Please update the application.");
							exitCode = ExitCodeOutdatedVersion;
							Console.WriteLine("Exit code:" + exitCode);
							return exitCode;
						}

						ScanProcessor processor = servicesProvider.GetRequiredService<ScanProcessor>();

						// A faulted task rethrows its own exception here, so the catch below logs it
						// and maps it to its exit code.
						await ScanConsoleRunner.RunAsync(processor, CommandParameters.NeedRestoreSources, (exception, s) => NLog.LogManager.GetCurrentClassLogger().Error(exception, s))
							.ContinueWith(t =>
							{
								exitCode = t.GetAwaiter().GetResult();
							}, TaskScheduler.Default);
					}
				}
				catch (Exception ex)
				{
					exitCode = ex.GetErrorExitCode();
					Console.WriteLine(ex.Message);
					NLog.LogManager.GetCurrentClassLogger().Error(ex);
				}

				// Release can throw if the mutex is not owned by this thread, for example after
				// the awaits resumed elsewhere; that failure is ignored so the exit code is still
				// reported.
				try
				{
					mutex.ReleaseMutex();
				}
				catch
				{
					// ignored
				}

				Console.WriteLine("Exit code:" + exitCode);
				return exitCode;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return ExitCodeError;
			}
			finally
			{
				// Flushes buffered NLog targets on every return path except the Ctrl+C exit.
				NLog.LogManager.Shutdown();
			}
		}

		/// <summary>
		/// Validates and stores the connection settings; exceptions that map to the generic code
		/// 1000 are rethrown, any specific code is returned.
		/// </summary>
		private static int SetSettings(string[] args)
		{
			try
			{
				SetSettingsCommandParameters.Load(args);
				var settings = new Common.Options.ServerConnectSettings
				{
					AccessToken = SetSettingsCommandParameters.AccessToken,
					EnterpriseApiUri = SetSettingsCommandParameters.ServerUrl,
				};

				ConfigurationHelper.ValidateConnectSettings(settings);
				ConfigurationHelper.SetUserAppSettingValue("ServerConnectSettings", settings);
				return ExitCodeSuccess;
			}
			catch (Exception ex)
			{
				int exitCode = ex.GetErrorExitCode();
				if (exitCode == ExitCodeError)
				{
					throw;
				}

				return exitCode;
			}
		}
	}
}
