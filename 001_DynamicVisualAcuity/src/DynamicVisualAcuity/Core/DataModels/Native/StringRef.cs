using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// A wide string (24 bytes): the characters inline at 0 while the capacity is 7 or less, else a
/// pointer to a heap buffer at 0; the size at 16 and the capacity at 20.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct StringRef
{
}
