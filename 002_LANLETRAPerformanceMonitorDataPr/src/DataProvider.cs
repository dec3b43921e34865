/*
 * Mirrors native adapter structures and declares delegate signatures for the native library's
 * entry points, so that readings can be marshalled across the interop boundary. The structs are
 * filled through IntPtr buffers handed to these delegates, so their field order and sizes must
 * match the native layout exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    /// <summary>
    /// C# structs are laid out sequentially by default, so this one keeps its declared field order
    /// even without an explicit StructLayout attribute.
    /// </summary>
    internal struct ADLMemoryInfo2
    {
        internal long MemorySize;
        /// <summary>
        /// Marshalled as an inline fixed buffer of 256 characters, so a longer string is cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string MemoryType;
        internal long MemoryBandwidth;
        internal long InvisibleMemorySize;
        internal long VisibleMemorySize;
    }

    /// <summary>
    /// The activity reading of one adapter, in the library's own field order. Clocks are in units
    /// of 10 kHz.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ADLPMActivity
    {
        internal int Size;
        /// <summary>
        /// For example, a reading of 85000 means 85000 × 10 kHz, which is 850 MHz.
        /// </summary>
        internal int EngineClock;
        internal int MemoryClock;
        internal int Vddc;
        internal int ActivityPercent;
        internal int CurrentPerformanceLevel;
        internal int CurrentBusSpeed;
        internal int CurrentBusLanes;
        internal int MaximumBusLanes;
        internal int Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ADLFanSpeedValue
    {
        internal int Size;
        internal int SpeedType;
        internal int FanSpeed;
        internal int Flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ADLTemperature
    {
        internal int Size;
        internal int Temperature;
    }

    /// <summary>
    /// The callback passed to ADL_Main_Control_Create, which returns a pointer to a block of the
    /// requested size.
    /// </summary>
    internal delegate IntPtr ADL_Main_Memory_Alloc(int size);
    internal delegate int ADL_Main_Control_Create(ADL_Main_Memory_Alloc callback, int enumConnectedAdapters);
    internal delegate int ADL_Main_Control_Destroy();
    /// <summary>
    /// The adapter count is written back through the ref parameter.
    /// </summary>
    internal delegate int ADL_Adapter_NumberOfAdapters_Get(ref int numAdapters);
    internal delegate int ADL_Adapter_AdapterInfo_Get(IntPtr info, int inputSize);
    internal delegate int ADL_Adapter_MemoryInfo2_Get(int adapterIndex, IntPtr memoryInfo2);
    internal delegate int ADL_Overdrive5_ODParameters_Get(int adapterIndex, IntPtr odParameters);
    internal delegate int ADL_Overdrive5_CurrentActivity_Get(int adapterIndex, IntPtr activity);
    internal delegate int ADL_Overdrive5_FanSpeed_Get(int adapterIndex, int thermalControllerIndex, IntPtr fanSpeedValue);
    internal delegate int ADL_Overdrive5_Temperature_Get(int adapterIndex, int thermalControllerIndex, IntPtr temperature);
}
