/*
 * An exception type that carries only a message and adds no members of its own.
 */
using System;

namespace AI.Enterprise.IssueTracker.Exceptions
{
    public class NoIssueFoundException : Exception
    {
        #region Constructor

        public NoIssueFoundException(string message)
            : base(message)
        {
        }

        #endregion
    }
}
