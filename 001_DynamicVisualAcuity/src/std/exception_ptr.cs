/*
 * An 8-byte native exception_ptr layout whose copy and destroy forward to Module1's
 * exception-pointer routines. Managed code copies or releases one only through these two static
 * pointer calls.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace std
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct exception_ptr
    {
        [SpecialName]
        public static unsafe void CopyFrom(exception_ptr* destination, exception_ptr* source)
        {
            Module1.__ExceptionPtrCopy(destination, source);
        }

        [SpecialName]
        public static unsafe void Destroy(exception_ptr* target)
        {
            Module1.__ExceptionPtrDestroy(target);
        }
    }
}
