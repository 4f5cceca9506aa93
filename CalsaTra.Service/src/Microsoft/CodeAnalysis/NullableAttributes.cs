/*
 * Declares the attributes that the C# nullable reference types feature looks up by name, so
 * nullable annotations can be recorded on frameworks that do not provide them. Each attribute is
 * internal and sealed.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute { }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event
        | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
        AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// A single flag is stored as a one-element array, giving NullableFlags the same array
        /// shape as the second constructor.
        /// </summary>
        public NullableAttribute(byte b) => NullableFlags = new[] { b };
        public NullableAttribute(byte[] b) => NullableFlags = b;

        public readonly byte[] NullableFlags;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Method
        | AttributeTargets.Interface,
        AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public NullableContextAttribute(byte b) => Flag = b;

        public readonly byte Flag;
    }
}
