/*
 * Holds a native min/max/step triple of three sequential ints, 12 bytes; ADLODParameters embeds
 * three of these inline, and the provider reads only Max from the clock ranges.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ADLODParameterRange
    {
        internal int Min;
        internal int Max;
        internal int Step;

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("ADLODParameterRange -----------------------------------");
            output.AppendLine("Min: " + Min);
            output.AppendLine("Max: " + Max);
            output.AppendLine("Step: " + Step);
            return output.ToString();
        }
    }
}
