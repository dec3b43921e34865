using System;
using System.Runtime.InteropServices;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    /// <summary>
    /// Field order and sizes must match the native struct, or marshaling breaks.
    /// </summary>
    internal struct ADLMemoryInfo2
    {
        internal long MemorySize;
        /// <summary>
        /// Marshaled inline as a fixed 256-character buffer, not a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string MemoryType;
        internal long MemoryBandwidth;
        internal long InvisibleMemorySize;
        internal long VisibleMemorySize;
    }

    internal delegate int ADL_Adapter_MemoryInfo2_Get(int adapterIndex, IntPtr memoryInfo2);
    internal delegate int ADL_Overdrive5_ODParameters_Get(int adapterIndex, IntPtr odParameters);
}
