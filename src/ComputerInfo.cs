using System;
using System.Runtime.InteropServices;

namespace Talrodex.Core
{
    /// <summary>
    /// Reads physical memory figures through the Win32 GlobalMemoryStatus call.
    /// </summary>
    public class ComputerInfo
    {
        [DllImport("kernel32")]
        private static extern void GlobalMemoryStatus(ref MemoryInfo memoryInfo);

        /// <summary>
        /// Field order and widths must match the native structure, because the call fills it by
        /// layout. The size fields are pointer-sized, 4 bytes in a 32-bit process and 8 in a
        /// 64-bit one.
        /// </summary>
        public struct MemoryInfo
        {
            public uint Length;
            public uint MemoryLoad;
            public UIntPtr TotalPhysical;
            public UIntPtr AvailablePhysical;
            public UIntPtr TotalPageFile;
            public UIntPtr AvailablePageFile;
            public UIntPtr TotalVirtual;
            public UIntPtr AvailableVirtual;
        }

        public static double GetComputerAvailableMemoryGb()
        {
            MemoryInfo info = new MemoryInfo();
            GlobalMemoryStatus(ref info);
            // Bytes to gigabytes by dividing by 1024 three times, e.g. 8589934592 bytes gives 8.0.
            return (ulong)info.AvailablePhysical / 1024.0 / 1024 / 1024;
        }
    }
}
