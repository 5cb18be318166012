/*
 * Internal marker attribute usable only on structs, once each, and not inherited.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class IsByRefLikeAttribute : Attribute {
        public IsByRefLikeAttribute() { }
    }
}
