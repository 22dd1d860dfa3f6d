/*
 * Two 4-byte native handle structs, one global and one in the Native namespace, expose copy and
 * destroy only as static pointer methods that forward to Module1. NativeRefHandle casts its
 * pointers to NativeHandle*, so both types go through the same CopyNativeHandle and
 * ReleaseNativeHandle routines.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// A 4-byte native handle; copy and destroy go through CopyNativeHandle and ReleaseNativeHandle.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct NativeHandle
{
	[SpecialName]
	public static unsafe void CopyFrom(NativeHandle* destination, NativeHandle* source)
	{
		global::Module1.CopyNativeHandle(destination, source);
	}

	[SpecialName]
	public static unsafe void Destroy(NativeHandle* target)
	{
		Module1.ReleaseNativeHandle(target);
	}
}


namespace DynamicVisualAcuity.Core.DataModels.Native
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct NativeRefHandle
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeRefHandle* destination, NativeRefHandle* source)
        {
            // The pointer casts rely on both structs sharing the same 4-byte sequential layout.
            Module1.CopyNativeHandle((NativeHandle*)destination, (NativeHandle*)source);
        }

        [SpecialName]
        public static unsafe void Destroy(NativeRefHandle* target)
        {
            Module1.ReleaseNativeHandle((NativeHandle*)target);
        }
    }
}
