/*
 * Fixed-message exception that GetErrorExitCode maps to exit code 3.
 */
using System;

namespace Messages.Exceptions
{
    public class InvalidAccessTokenException : Exception
    {
        public InvalidAccessTokenException()
            : base("The access token is empty.")
        {
        }
    }
}
