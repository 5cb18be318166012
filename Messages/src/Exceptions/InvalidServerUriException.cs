/*
 * Fixed-message exception that GetErrorExitCode maps to exit code 2.
 */
using System;

namespace Messages.Exceptions
{
    public class InvalidServerUriException : Exception
    {
        public InvalidServerUriException()
            : base("The server URI is empty or not a valid absolute URI.")
        {
        }
    }
}
