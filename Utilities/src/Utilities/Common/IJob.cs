using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Utilities.Common
{
    /// <summary>
    /// Contract for a job that owns a root process plus any processes attached later by handle or
    /// identifier. IsAlive covers the job, while RootProcessIsAlive covers only the root. Start
    /// accepts either a prepared ProcessStartInfo or an executable with arguments, an optional
    /// working directory, window settings, and a callback that receives the environment dictionary.
    /// The timeout overloads of Wait and WaitAsync return null when time runs out instead of an
    /// exit value.
    /// </summary>
    public interface IJob
    {
        /// <summary>
        /// Gets whether the job is alive.
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// Gets whether the root process of the job is alive.
        /// </summary>
        bool RootProcessIsAlive { get; }

        /// <summary>
        /// The start info of the root process.
        /// </summary>
        ProcessStartInfo StartInfo { get; }

        /// <summary>
        /// Gets the root process of the job.
        /// </summary>
        Process GetRootProcess();

        /// <summary>
        /// Adds a process to the job by its handles.
        /// </summary>
        bool AddProcess(IntPtr processHandle, IntPtr threadHandle);

        /// <summary>
        /// Adds a process to the job by its identifier.
        /// </summary>
        bool AddProcess(int processId);

        /// <summary>
        /// Sets the job property to terminate the root processes tree when the job is closed.
        /// </summary>
        void SetPropertyToTerminateRootProcessesTreeOnJobClose(bool isBreakaway);

        /// <summary>
        /// Starts the root process of the job.
        /// </summary>
        void Start(ProcessStartInfo startInfo);

        /// <summary>
        /// Starts the root process of the job.
        /// </summary>
        void Start(string pathToExecutable, string arguments, string workingDir = null, bool createNoWindow = true, ProcessWindowStyle windowStyle = ProcessWindowStyle.Hidden, Action<IDictionary<string, string>> updateEnvironment = null);

        /// <summary>
        /// Closes the job asynchronously.
        /// </summary>
        Task CloseAsync();

        /// <summary>
        /// Closes the job.
        /// </summary>
        void Close();

        /// <summary>
        /// Waits for the root process to exit. A wrapper for <see cref="Process.WaitForExit()"/>.
        /// </summary>
        /// <returns>The status code value of the received data.</returns>
        int Wait();

        /// <summary>
        /// Waits for the root process to exit within the timeout.
        /// </summary>
        /// <returns>The status code value of the received data, or <see langword="null"/> if timeout is reached.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="millisecondsTimeout"/> is invalid.</exception>
        int? Wait(int millisecondsTimeout);

        /// <summary>
        /// The task that returns the value of the status code of the received data. An asynchronous wrapper for <see cref="Process.WaitForExit()"/>.
        /// </summary>
        /// <returns>The status code value of the received data.</returns>
        /// <exception cref="InvalidOperationException">If the caller is standalone job and has no access to the root process handle.</exception>
        Task<int> WaitAsync();

        /// <summary>
        /// The task that returns the value of the status code of the received data. An asynchronous wrapper for <see cref="Process.WaitForExit()"/>.
        /// </summary>
        /// <returns>The status code value of the received data.</returns>
        /// <exception cref="InvalidOperationException">If the caller is standalone job and has no access to the root process handle.</exception>
        Task<int> WaitAsync(CancellationToken token);

        /// <summary>
        /// The task that returns the value of the status code of the received data. An asynchronous wrapper for <see cref="IJob.Wait(int)"/>.
        /// </summary>
        /// <returns>The status code value of the received data, or <see langword="null"/> if timeout is reached.</returns>
        /// <exception cref="InvalidOperationException">If the caller is standalone job and has no access to the root process handle.</exception>
        Task<int?> WaitAsync(int millisecondsTimeout);
    }
}
