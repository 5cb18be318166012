/*
 * Stops Json.NET from applying a contract converter to concrete types that are assignable to T.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace AI.Enterprise.IssueTracker.Entities
{
    public sealed class BaseSpecifiedConcreteClassConverter<T> : DefaultContractResolver
    {
        #region Methods

        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            // Abstract types and unrelated types still resolve their converters the default way.
            if (!objectType.IsAbstract && typeof(T).IsAssignableFrom(objectType))
                return null;

            return base.ResolveContractConverter(objectType);
        }

        #endregion
    }
}
