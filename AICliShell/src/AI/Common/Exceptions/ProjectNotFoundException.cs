/*
 * Exception that GetErrorExitCode maps to exit code 4.
 */
using System;

namespace AI.Common.Exceptions
{
    public class ProjectNotFoundException : Exception
    {
        public ProjectNotFoundException(string message)
            : base(message)
        {
        }
    }
}
