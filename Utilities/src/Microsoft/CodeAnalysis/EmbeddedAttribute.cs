/*
 * Internal marker attribute with no members, applied to the IsReadOnlyAttribute declaration.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    { }
}
