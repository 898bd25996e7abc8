/*
 * Declares attribute types that C# nullable annotations are recorded with, for builds whose
 * libraries lack them. Warnings are disabled across the file.
 */
#pragma warning disable

namespace System.Runtime.CompilerServices {

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;
        /// <summary>
        /// Both constructors fill the same field; a single byte becomes a one-element array.
        /// </summary>
        public NullableAttribute(byte b) { NullableFlags = new byte[] { b }; }
        public NullableAttribute(byte[] b) { NullableFlags = b; }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// A single flag that applies to the whole type or member carrying it.
        /// </summary>
        public readonly byte Flag;
        public NullableContextAttribute(byte b) { Flag = b; }
    }
}

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// An empty marker attribute with no members.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

#pragma warning restore
