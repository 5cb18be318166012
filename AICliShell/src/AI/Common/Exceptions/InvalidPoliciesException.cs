/*
 * Exception that GetErrorExitCode maps to exit code 5.
 */
using System;

namespace AI.Common.Exceptions
{
    public class InvalidPoliciesException : Exception
    {
        public InvalidPoliciesException(string message)
            : base(message)
        {
        }
    }
}
