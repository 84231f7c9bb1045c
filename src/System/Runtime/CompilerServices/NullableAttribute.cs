/*
 * Carries nullable annotation flags as a byte array; the single-byte constructor wraps one flag
 * into a one-element array, while the array constructor keeps the passed array reference.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Class
    | AttributeTargets.Event
    | AttributeTargets.Field
    | AttributeTargets.GenericParameter
    | AttributeTargets.Parameter
    | AttributeTargets.Property
    | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
internal sealed class NullableAttribute : Attribute
{
    public readonly byte[] NullableFlags;

    public NullableAttribute(byte flag)
    {
        NullableFlags = new[] { flag };
    }

    public NullableAttribute(byte[] flags)
    {
        NullableFlags = flags;
    }
}
