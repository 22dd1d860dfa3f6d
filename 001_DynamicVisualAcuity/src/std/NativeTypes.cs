/*
 * Declares empty structs that give native C++ objects a managed pointer type. NativeCppClass marks
 * them as native, and each StructLayout Size fixes how many bytes the object spans, so allocations
 * and pointer arithmetic match the native layout. Having no fields, their contents are reached
 * only by byte offset, as Module1 does with the tester. Several names share a size of 40, 12, 8, 4
 * or 1 bytes, and code moves between them by pointer casts, as StartTest does when it treats an
 * 8-byte pair as a NativeObject.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace std
{
    /// <summary>
    /// The first 40 bytes of a notifying object. Bytes 36..40 hold a NativeHandle to the managed
    /// handler delegate; 0 means no handler.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct NotifyBase
    {
    }

    /// <summary>
    /// Shares the 40-byte size of NotifyBase. Like every struct here it has no fields, so its bytes
    /// are reached only through offsets.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct ChangeNotifier
    {
    }

    /// <summary>
    /// DestroyTester casts the tester pointer to this type for ResetChangeSource, so a tester's
    /// first 40 bytes are read as one of these.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct ChangeSourceBase
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct PropertyChangeBase
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct NativeDataModel
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct StateBase
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct ReadyStateBase
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct FlagHolder
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct PropertyBag
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct ListBase
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct ChangeStateBase
    {
    }

    /// <summary>
    /// A shared pointer pair: the object pointer at 0 and its control block at 4 (0 = none).
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct EntryNode
    {
    }

    /// <summary>
    /// Eight bytes, the same size as the EntryNode pointer pair.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeResult
    {
    }

    /// <summary>
    /// StartTest casts both the pair at tester offset 296 and a model entry to this type before
    /// CopyFilePair.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeObject
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeResultBase
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct TesterHolder
    {
    }

    /// <summary>
    /// A vector: begin, end and capacity end at 0, 4 and 8.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct EntryVector
    {
    }

    /// <summary>
    /// Twelve bytes, the same size as the three pointers of EntryVector.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct NodeVector
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct IntVector
    {
    }

    /// <summary>
    /// An iterator: one element pointer.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct PointerCursor
    {
    }

    /// <summary>
    /// Four bytes, one pointer wide like PointerCursor.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct EntryIterator
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct IntIterator
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct IteratorPosition
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct BufferHeader
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct BytePointerHolder
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct ValueSlot
    {
    }

    /// <summary>
    /// Size 1 because a C++ class without members still occupies one byte, and the declared size
    /// must match that.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Container_base0
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _One_then_variadic_args_t
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct _Ref_count_base
    {
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct type_info
    {
    }
}
