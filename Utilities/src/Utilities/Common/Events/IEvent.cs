/*
 * Interfaces that expose a pair of events, one with ordinary handlers and one with Task-returning
 * handlers, in a plain form and a form generic over EventArgs.
 */
using System;
using System.Reflection;

namespace Utilities.Common.Events
{
    public interface IEvent
    {
        event EventHandler Sync;
        event AsyncEventHandler Async;
    }

    [Obfuscation(Exclude = false, Feature = "-rename", ApplyToMembers = true)]
    public interface IEvent<T> where T : EventArgs
    {
        event EventHandler<T> Sync;
        event AsyncEventHandler<T> Async;
    }
}
