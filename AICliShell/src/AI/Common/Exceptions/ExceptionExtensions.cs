/*
 * Turns an exception into the process exit code by its runtime type, so a console run can tell the
 * known errors apart from the rest.
 */
using System;
using Messages.Exceptions;

namespace AI.Common.Exceptions
{
    /// <summary>
    /// Maps errors to process exit codes. 0, 1000, 100, -1, 27 and 28 are used by Program and
    /// FlowProcessor, so the known errors take 2 to 6.
    /// </summary>
    public static class ExceptionExtensions
    {
        public const int ExitCodeUnknownError = 1000;
        public const int ExitCodeInvalidServerUri = 2;
        public const int ExitCodeInvalidAccessToken = 3;
        public const int ExitCodeProjectNotFound = 4;
        public const int ExitCodeInvalidPolicies = 5;
        public const int ExitCodeScanRemoved = 6;

        public static int GetErrorExitCode(this Exception ex)
        {
            // Matching is by type, so a subclass of a listed exception gets its base's code;
            // anything unlisted, or a null exception, falls to 1000.
            switch (ex)
            {
                case InvalidServerUriException _:
                    return ExitCodeInvalidServerUri;
                case InvalidAccessTokenException _:
                    return ExitCodeInvalidAccessToken;
                case ProjectNotFoundException _:
                    return ExitCodeProjectNotFound;
                case InvalidPoliciesException _:
                    return ExitCodeInvalidPolicies;
                case ScanRemovedException _:
                    return ExitCodeScanRemoved;
                default:
                    return ExitCodeUnknownError;
            }
        }
    }
}
