using System;
using MessagePack;

namespace Messages.DataContracts.Queue
{
    /// <summary>
    /// Base of every message sent to all listeners; Id takes MessagePack key 0, so derived
    /// messages start their own keys at 1.
    /// </summary>
    public abstract class BroadcastMessage
    {
        #region Properties

        [Key(0)]
        public Guid Id { get; }

        #endregion

        #region Constructors

        protected BroadcastMessage(Guid id)
        {
            Id = id;
        }

        #endregion
    }
}
