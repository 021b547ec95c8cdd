using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
  // Module1 keeps every native address in an int, so every block must lie below 2^31. A 32-bit
  // process takes its blocks from the process heap. A 64-bit one takes them from one region
  // reserved at a fixed low address: blocks are whole powers of two (an 8-byte header holding the
  // power, then the data), cut from the region's top and, once deleted, kept on a list per power
  // for the next @new of that size.
  private const long LowRegionBase = 0x10000000L;
  private const long LowRegionSize = 0x60000000L;
  private static readonly object lowRegionLock = new object();
  // The region's first unused byte; 0 until the region is reserved.
  private static long lowRegionTop;
  // The first deleted block of each power, 0 for none; a deleted block keeps the next at +8.
  private static readonly int[] lowFreeBlocks = new int[32];

  [DllImport("libc", EntryPoint = "mmap", SetLastError = true)]
  private static extern unsafe void* mmap(void* addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

  [DllImport("libc", EntryPoint = "munmap", SetLastError = true)]
  private static extern unsafe int munmap(void* addr, UIntPtr length);

  /// <summary>
  /// Returns p0 bytes, uninitialised, or null when they cannot be had.
  /// </summary>
  internal static unsafe void* @new(uint p0)
  {
    if (IntPtr.Size == 4)
    {
      if (p0 > int.MaxValue)
        return null;
      try
      {
        return Marshal.AllocHGlobal((int) p0).ToPointer();
      }
      catch (OutOfMemoryException)
      {
        return null;
      }
    }
    long total = (long) p0 + 8L;
    if (total > LowRegionSize)
      return null;
    int power = 4;
    while (1L << power < total)
      ++power;
    lock (Module1.lowRegionLock)
    {
      if (Module1.lowRegionTop == 0L && !Module1.ReserveLowRegion())
        return null;
      int block = Module1.lowFreeBlocks[power];
      if (block != 0)
      {
        Module1.lowFreeBlocks[power] = *(int*) (block + 8);
      }
      else
      {
        if (Module1.lowRegionTop + (1L << power) > LowRegionBase + LowRegionSize)
          return null;
        block = (int) Module1.lowRegionTop;
        Module1.lowRegionTop += 1L << power;
      }
      *(int*) block = power;
      return (void*) (block + 8);
    }
  }

  internal static unsafe void delete(void* p0)
  {
    if (p0 == null)
      return;
    if (IntPtr.Size == 4)
    {
      Marshal.FreeHGlobal((IntPtr) p0);
      return;
    }
    lock (Module1.lowRegionLock)
    {
      int block = (int) p0 - 8;
      int power = *(int*) block;
      *(int*) (block + 8) = Module1.lowFreeBlocks[power];
      Module1.lowFreeBlocks[power] = block;
    }
  }

  /// <summary>
  /// Maps the region, readable and writable, committed page by page as it is touched; false when
  /// its address is taken.
  /// </summary>
  private static unsafe bool ReserveLowRegion()
  {
    // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE.
    void* region = Module1.mmap((void*) LowRegionBase, (UIntPtr) (ulong) LowRegionSize, 3, 0x104022, -1, IntPtr.Zero);
    if ((long) region != LowRegionBase)
    {
      // A kernel without MAP_FIXED_NOREPLACE takes the address as a hint and may map elsewhere.
      if ((long) region != -1L)
        Module1.munmap(region, (UIntPtr) (ulong) LowRegionSize);
      return false;
    }
    Module1.lowRegionTop = LowRegionBase;
    return true;
  }
}
