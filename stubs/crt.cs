// Stand-in for the C runtime functions the program names: _time64 from the managed clock, and
// fgetc/fputc/ungetc as the real C runtime (msvcrt, which Mono maps to libc).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct _iobuf
{
}

internal unsafe partial class Module1
{
    internal static unsafe long _time64(long* time)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (time != null)
        {
            *time = now;
        }
        return now;
    }

    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int fgetc(_iobuf* stream);

    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int fputc(int character, _iobuf* stream);

    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int ungetc(int character, _iobuf* stream);
}
