/*
 * Mirrors one adapter record from the native ADL adapter-info call so the marshaler can copy it
 * out of unmanaged memory field by field. GPUMetricDataProvider reads AdapterIndex, BusNumber,
 * VendorID, UDID and AdapterName from it, and logs the whole record through ToString.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    /// <summary>
    /// Sequential layout with Ansi strings makes each ByValTStr field an inline 256-byte block. The
    /// record is therefore 9 ints plus 6 blocks, 36 + 1536 = 1572 bytes, and every int lands on a
    /// 4-byte boundary (BusNumber at 264, Present at 792, OSDisplayIndex at 1568). Reordering,
    /// adding or resizing a field shifts these offsets and misreads the native data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ADLAdapterInfo
    {
        int Size;
        internal int AdapterIndex;

        /// <summary>
        /// The text is stored inside the record, not behind a pointer, and the marshaler stops at
        /// the terminator, so at most 255 characters come back.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLBase.ADL_MAX_PATH)]
        internal string UDID;

        internal int BusNumber;
        internal int DriverNumber;
        internal int FunctionNumber;
        internal int VendorID;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLBase.ADL_MAX_PATH)]
        internal string AdapterName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLBase.ADL_MAX_PATH)]
        internal string DisplayName;

        internal int Present;
        internal int Exist;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLBase.ADL_MAX_PATH)]
        internal string DriverPath;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLBase.ADL_MAX_PATH)]
        internal string DriverPathExt;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLBase.ADL_MAX_PATH)]
        internal string PNPString;

        internal int OSDisplayIndex;

        /// <summary>
        /// Builds a multi-line dump, one "Name: value" line per field under a header line, which
        /// the provider writes to the debug log for each kept adapter.
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("ADLAdapterInfo ---------------------------------------");
            output.AppendLine("Size: " + Size);
            output.AppendLine("AdapterIndex: " + AdapterIndex);
            output.AppendLine("UDID: " + UDID);
            output.AppendLine("BusNumber: " + BusNumber);
            output.AppendLine("DriverNumber: " + DriverNumber);
            output.AppendLine("FunctionNumber: " + FunctionNumber);
            output.AppendLine("VendorID: " + VendorID);
            output.AppendLine("AdapterName: " + AdapterName);
            output.AppendLine("DisplayName: " + DisplayName);
            output.AppendLine("Present: " + Present);
            output.AppendLine("Exist: " + Exist);
            output.AppendLine("DriverPath: " + DriverPath);
            output.AppendLine("DriverPathExt: " + DriverPathExt);
            output.AppendLine("PNPString: " + PNPString);
            output.AppendLine("OSDisplayIndex: " + OSDisplayIndex);
            return output.ToString();
        }
    }
}
