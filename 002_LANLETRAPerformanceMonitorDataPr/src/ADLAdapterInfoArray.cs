/*
 * Marshals exactly 40 ADLAdapterInfo entries inline as one fixed, by-value array.
 */
using System.Runtime.InteropServices;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    internal struct ADLAdapterInfoArray
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        internal ADLAdapterInfo[] ADLAdapterInfo;
    }
}
