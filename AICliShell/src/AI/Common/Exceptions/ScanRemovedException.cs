/*
 * Fixed-message exception that GetErrorExitCode maps to exit code 6.
 */
using System;

namespace AI.Common.Exceptions
{
    public class ScanRemovedException : Exception
    {
        public ScanRemovedException()
            : base("Scan was removed.")
        {
        }
    }
}
