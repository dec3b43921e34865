/*
 * Receives the overdrive parameter record that GPUMetricDataProvider fills through
 * ADL_Overdrive5_ODParameters_Get, taking the engine and memory clock maxima from it. The three
 * ranges are embedded inline, so the layout is five ints followed by three 12-byte ranges, 20 + 36
 * = 56 bytes. ToString prints each range's own multi-line dump after its label.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ADLODParameters
    {
        internal int Size;
        internal int NumberOfPerformanceLevels;
        internal int ActivityReportingSupported;
        internal int DiscretePerformanceLevels;
        internal int Reserved;
        internal ADLODParameterRange EngineClock;
        internal ADLODParameterRange MemoryClock;
        internal ADLODParameterRange Vddc;

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("ADLODParameters ---------------------------------------");
            output.AppendLine("Size: " + Size);
            output.AppendLine("NumberOfPerformanceLevels: " + NumberOfPerformanceLevels);
            output.AppendLine("ActivityReportingSupported: " + ActivityReportingSupported);
            output.AppendLine("DiscretePerformanceLevels: " + DiscretePerformanceLevels);
            output.AppendLine("Reserved: " + Reserved);
            output.AppendLine("EngineClock: " + EngineClock);
            output.AppendLine("MemoryClock: " + MemoryClock);
            output.AppendLine("Vddc: " + Vddc);
            return output.ToString();
        }
    }
}
