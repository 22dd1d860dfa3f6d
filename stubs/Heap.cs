// Stand-in for the C++ heap (operator new and the sized operator delete). Native pointers are
// kept in 4-byte fields, so every block must lie below 2 GiB: on Windows the program is 32-bit and
// takes its blocks from the process heap; elsewhere one arena is mapped low with mmap and handed
// out here, each freed block kept for the next request of its size.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    private const long ArenaSize = 256L << 20;
    private static readonly object _heapLock = new object();
    private static readonly Dictionary<uint, Stack<IntPtr>> _freeBlocks = new Dictionary<uint, Stack<IntPtr>>();
    private static byte* _arenaNext;
    private static byte* _arenaEnd;

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    [DllImport("libc")]
    private static extern int munmap(IntPtr addr, UIntPtr length);

    internal static unsafe void* @new(uint size)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            return (void*)Marshal.AllocHGlobal((int)size);
        }
        // Blocks are kept 8-byte aligned, so doubles in native objects stay aligned.
        size = size == 0u ? 8u : (size + 7u) & ~7u;
        lock (_heapLock)
        {
            Stack<IntPtr> free;
            if (_freeBlocks.TryGetValue(size, out free) && free.Count != 0)
            {
                return (void*)free.Pop();
            }
            if (_arenaNext == null)
            {
                MapArena();
            }
            if (_arenaEnd - _arenaNext < size)
            {
                throw new OutOfMemoryException();
            }
            byte* block = _arenaNext;
            _arenaNext += size;
            return block;
        }
    }

    internal static unsafe void delete(void* block, uint size)
    {
        if (block == null)
        {
            return;
        }
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            Marshal.FreeHGlobal((IntPtr)block);
            return;
        }
        size = size == 0u ? 8u : (size + 7u) & ~7u;
        lock (_heapLock)
        {
            Stack<IntPtr> free;
            if (!_freeBlocks.TryGetValue(size, out free))
            {
                free = new Stack<IntPtr>();
                _freeBlocks.Add(size, free);
            }
            free.Push((IntPtr)block);
        }
    }

    private static void MapArena()
    {
        const int protReadWrite = 3, mapPrivateAnonymous = 0x22;
        // Each hint is tried in turn until the kernel places the arena where it was asked.
        for (long hint = 0x10000000L; hint + ArenaSize <= 0x80000000L; hint += 0x10000000L)
        {
            IntPtr arena = mmap((IntPtr)hint, (UIntPtr)(ulong)ArenaSize, protReadWrite, mapPrivateAnonymous, -1, IntPtr.Zero);
            if (arena == (IntPtr)hint)
            {
                _arenaNext = (byte*)arena;
                _arenaEnd = _arenaNext + ArenaSize;
                return;
            }
            if (arena != (IntPtr)(-1))
            {
                munmap(arena, (UIntPtr)(ulong)ArenaSize);
            }
        }
        throw new OutOfMemoryException("No room below 2 GiB for the native heap.");
    }
}
