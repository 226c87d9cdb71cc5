using System;
using System.Runtime.InteropServices;

// Stand-in for the C++ runtime's operator new and delete. Module1 keeps pointers in 32-bit ints, so
// every block comes from one arena mapped below 2 GB. Each block has its size in the 8 bytes before
// it; a block given back is reused by a later allocation that fits. Blocks come zero-filled.
internal partial class Module1
{
    private const int HeapBase = 0x20000000;
    private const int HeapSize = 0x10000000;
    private static readonly object heapLock = new object();
    private static int heapNext;
    private static int heapFree;

    [DllImport("libc")]
    private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    internal static unsafe void* @new(uint n)
    {
        ulong size = Math.Max(8ul, ((ulong)n + 7ul) & ~7ul);
        lock (heapLock)
        {
            if (heapNext == 0)
            {
                // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE
                IntPtr arena = mmap(new IntPtr(HeapBase), new UIntPtr((uint)HeapSize), 3, 0x4022, -1, IntPtr.Zero);
                if (arena != new IntPtr(HeapBase))
                {
                    throw new InvalidOperationException("the native heap could not be mapped at 0x20000000 (got 0x" + arena.ToString("x") + ")");
                }
                heapNext = HeapBase;
            }

            int prev = 0;
            for (int p = heapFree; p != 0; prev = p, p = *(int*)p)
            {
                uint have = *(uint*)(p - 8);
                if (have >= size)
                {
                    if (prev == 0)
                    {
                        heapFree = *(int*)p;
                    }
                    else
                    {
                        *(int*)prev = *(int*)p;
                    }
                    for (uint i = 0; i < have; i++)
                    {
                        *((byte*)p + i) = 0;
                    }
                    return (void*)p;
                }
            }

            if (size + 8ul > (ulong)(HeapBase + HeapSize - heapNext))
            {
                throw new OutOfMemoryException("bad_alloc: " + n + " bytes");
            }
            int block = heapNext + 8;
            *(uint*)(block - 8) = (uint)size;
            heapNext = block + (int)size;
            return (void*)block;
        }
    }

    // The large-block path (4096 bytes and up).
    internal static unsafe void* AllocateLargeBlock(uint n)
    {
        return @new(n);
    }

    internal static unsafe void delete(void* p, uint n)
    {
        if (p != null)
        {
            lock (heapLock)
            {
                *(int*)p = heapFree;
                heapFree = (int)p;
            }
        }
    }
}
