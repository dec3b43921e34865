/*
 * Binds the ADL entry points in the 32-bit atiadlxx.dll for the ADLBase layer. Each Import_
 * override returns a delegate over one extern in ADLImport32. Exists_ADLLibrary asks the loaded
 * library itself whether a named export is present. Availability is probed once, by the singleton
 * ADLCheckLibrary32: its constructor makes the first P/Invoke call, which loads the DLL, and then
 * stores the module handle. That handle is set only in the constructor, so if the probe fails,
 * every later IsFunctionValid check returns false.
 */
using System;
using System.Runtime.InteropServices;
using static LANLETRA.PerformanceMonitor.Common.Settings;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    /// <summary>
    /// Mirrors ADL64 line for line, except that every import here targets atiadlxx.dll instead of
    /// atiadlxy.dll.
    /// </summary>
    internal sealed class ADL32 : ADLBase
    {
        /// <summary>
        /// No further native call is made when the probe stored no handle, and the answer is then
        /// false. Otherwise the library's own IsFunctionValid decides for the given export name.
        /// </summary>
        protected override bool Exists_ADLLibrary(string name)
        {
            return ADLCheckLibrary32.IsFunctionValid(name);
        }

        /// <summary>
        /// A method-group conversion turns the extern into a delegate of the type the base
        /// declares. Invoking it calls straight into the DLL, which the runtime loads on first use
        /// if the probe has not already done so.
        /// </summary>
        protected override ADL_Main_Control_Create Import_ADL_Main_Control_Create()
        {
            return ADLImport32.ADL_Main_Control_Create;
        }

        /// <summary>
        /// Unlike the finalizer below, this delegate carries no handle check; calling it with no
        /// DLL present throws DllNotFoundException.
        /// </summary>
        protected override ADL_Main_Control_Destroy Import_ADL_Main_Control_Destroy()
        {
            return ADLImport32.ADL_Main_Control_Destroy;
        }

        /// <summary>
        /// The extern takes the count by ref, so the delegate type must also declare a ref int
        /// parameter for this conversion to compile.
        /// </summary>
        protected override ADL_Adapter_NumberOfAdapters_Get Import_ADL_Adapter_NumberOfAdapters_Get()
        {
            return ADLImport32.ADL_Adapter_NumberOfAdapters_Get;
        }

        protected override ADL_Adapter_AdapterInfo_Get Import_ADL_Adapter_AdapterInfo_Get()
        {
            return ADLImport32.ADL_Adapter_AdapterInfo_Get;
        }

        protected override ADL_Adapter_MemoryInfo2_Get Import_ADL_Adapter_MemoryInfo2_Get()
        {
            return ADLImport32.ADL_Adapter_MemoryInfo2_Get;
        }

        protected override ADL_Overdrive5_ODParameters_Get Import_ADL_Overdrive5_ODParameters_Get()
        {
            return ADLImport32.ADL_Overdrive5_ODParameters_Get;
        }

        protected override ADL_Overdrive5_CurrentActivity_Get Import_ADL_Overdrive5_CurrentActivity_Get()
        {
            return ADLImport32.ADL_Overdrive5_CurrentActivity_Get;
        }

        protected override ADL_Overdrive5_FanSpeed_Get Import_ADL_Overdrive5_FanSpeed_Get()
        {
            return ADLImport32.ADL_Overdrive5_FanSpeed_Get;
        }

        protected override ADL_Overdrive5_Temperature_Get Import_ADL_Overdrive5_Temperature_Get()
        {
            return ADLImport32.ADL_Overdrive5_Temperature_Get;
        }

        /// <summary>
        /// Holds the single module handle for the 32-bit library. The static field ADLCheckLibrary_
        /// creates the only instance, and the private constructor stops code outside this class
        /// from making another.
        /// </summary>
        private class ADLCheckLibrary32
        {
            /// <summary>
            /// Zero means the probe threw, got a result other than 1, or GetModuleHandle found
            /// nothing; both static helpers treat Zero as "library absent".
            /// </summary>
            private IntPtr ADLLibrary = IntPtr.Zero;

            /// <summary>
            /// Runs once, from the static initializer. A Zero module is passed because no handle
            /// exists yet. A missing DLL, a missing export or any other exception is caught and
            /// ignored, so construction never throws and ADLLibrary simply stays Zero.
            /// </summary>
            private ADLCheckLibrary32()
            {
                // try to verify the 32-bit library can be loaded
                try
                {
                    // Only a return of exactly 1 counts as success; any other value skips the
                    // handle lookup and the log line.
                    if (1 == ADLImport32.ADL_Main_Control_IsFunctionValid(IntPtr.Zero, "ADL_Main_Control_Create"))
                    {
                        // GetModuleHandle finds only modules already loaded in the process, which
                        // the P/Invoke call above has just done. This literal must match
                        // Atiadlxx_FileName, or the lookup returns Zero.
                        ADLLibrary = ADLImport32.GetModuleHandle("atiadlxx.dll");
                        Logger.Debug("Loaded 32-bit ADL library");
                    }
                }
                catch (DllNotFoundException)
                {
                }
                catch (System.EntryPointNotFoundException)
                {
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Calls Destroy only if the probe stored a handle, so a process without the library
            /// never calls into it from the finalizer.
            /// </summary>
            ~ADLCheckLibrary32()
            {
                if (IntPtr.Zero != ADLCheckLibrary_.ADLLibrary)
                {
                    ADLImport32.ADL_Main_Control_Destroy();
                }
            }

            /// <summary>
            /// The Zero test short-circuits before the extern runs, so a failed probe never reaches
            /// a native call that would throw again because the DLL is absent.
            /// </summary>
            internal static bool IsFunctionValid(string functionName)
            {
                var valid = false;

                if (IntPtr.Zero != ADLCheckLibrary_.ADLLibrary &&
                    1 == ADLImport32.ADL_Main_Control_IsFunctionValid(ADLCheckLibrary_.ADLLibrary,
                        functionName))
                {
                    valid = true;
                }

                return valid;
            }

            /// <summary>
            /// Resolves an export through the library's own lookup rather than kernel32. Returns
            /// Zero when the probe failed, and otherwise whatever the native call returns,
            /// including Zero.
            /// </summary>
            internal static IntPtr GetProcAddress(string functionName)
            {
                var address = IntPtr.Zero;

                if (IntPtr.Zero != ADLCheckLibrary_.ADLLibrary)
                {
                    address = ADLImport32.ADL_Main_Control_GetProcAddress(ADLCheckLibrary_.ADLLibrary,
                        functionName);
                }

                return address;
            }
            /// <summary>
            /// The runtime runs this initializer before any static field of ADLCheckLibrary32 is
            /// read, so both helpers always see the probe's result. Because the constructor catches
            /// every exception, type initialization cannot fail here.
            /// </summary>
            private static ADLCheckLibrary32 ADLCheckLibrary_ = new ADLCheckLibrary32();
        }

        /// <summary>
        /// Raw P/Invoke declarations, each using the C calling convention. The int results are
        /// passed back unchanged to whoever invokes the delegates, and string arguments such as
        /// procName use the default ANSI marshalling.
        /// </summary>
        private static class ADLImport32
        {
            /// <summary>
            /// With the default CharSet and ExactSpelling false, the string is marshalled as ANSI
            /// and the runtime binds the ANSI variant of GetModuleHandle.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle")]
            internal static extern IntPtr GetModuleHandle(string moduleName);

            /// <summary>
            /// Every ADL import in this class binds to this file name; keep the literal in the
            /// probe's GetModuleHandle call identical to it.
            /// </summary>
            internal const string Atiadlxx_FileName = "atiadlxx.dll";
            internal const string Kernel32_FileName = "kernel32.dll";

            #region Methods

            #region ADL_Main_Control_Create

            /// <summary>
            ///     ADL_Main_Control_Create
            /// </summary>
            /// <param name="callback">The ADL_Main_Control_Create callback.</param>
            /// <param name="enumConnectedAdapters">The enumConnectedAdapters.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Main_Control_Create(ADL_Main_Memory_Alloc callback, int enumConnectedAdapters);

            #endregion ADL_Main_Control_Create

            #region ADL_Main_Control_Destroy
            /// <summary>
            ///     Destroys the ADL_Main_Control_Destroy
            /// </summary>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Main_Control_Destroy();
            #endregion ADL_Main_Control_Destroy

            #region ADL_Main_Control_IsFunctionValid

            /// <summary>
            ///     Determines whether [is ADL function valid] [the specified module].
            /// </summary>
            /// <param name="module">The module.</param>
            /// <param name="procName">Name of the procedure.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Main_Control_IsFunctionValid(IntPtr module, string procName);

            #endregion ADL_Main_Control_IsFunctionValid

            #region ADL_Main_Control_GetProcAddress
            /// <param name="module">The module.</param>
            /// <param name="procName">Name of the procedure.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr ADL_Main_Control_GetProcAddress(IntPtr module, string procName);

            #endregion ADL_Main_Control_GetProcAddress

            #region ADL_Main_Control_NumberOfAdapters_Get

            /// <summary>
            ///     Gets the number of adapters.
            /// </summary>
            /// <param name="numAdapters">The number adapters.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Adapter_NumberOfAdapters_Get(ref int numAdapters);
            #endregion ADL_Main_Control_NumberOfAdapters_Get

            #region ADL_Adapter_AdapterInfo_Get

            /// <summary>
            ///     Gets the adapter information.
            /// </summary>
            /// <param name="info">The information.</param>
            /// <param name="inputSize">Size of the input.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Adapter_AdapterInfo_Get(IntPtr info, int inputSize);

            #endregion ADL_Adapter_AdapterInfo_Get

            #region ADL_Adapter_MemoryInfo2_Get

            /// <summary>
            ///     Gets the memory information2.
            /// </summary>
            /// <param name="adapterIndex">Index of the adapter.</param>
            /// <param name="memoryInfo2">The memory information2.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Adapter_MemoryInfo2_Get(int adapterIndex, IntPtr memoryInfo2);

            #endregion ADL_Adapter_MemoryInfo2_Get

            #region ADL_Overdrive5_ODParameters_Get

            /// <summary>
            ///     Gets the odparameters.
            /// </summary>
            /// <param name="adapterIndex">Index of the adapter.</param>
            /// <param name="odParameters">The odparameters.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Overdrive5_ODParameters_Get(int adapterIndex, IntPtr odParameters);

            #endregion ADL_Overdrive5_ODParameters_Get

            #region ADL_Overdrive5_CurrentActivity_Get

            /// <summary>
            ///     Gets the current activity.
            /// </summary>
            /// <param name="adapterIndex">Index of the adapter.</param>
            /// <param name="activity">The activity.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Overdrive5_CurrentActivity_Get(int adapterIndex, IntPtr activity);

            #endregion ADL_Overdrive5_CurrentActivity_Get

            #region ADL_Overdrive5_FanSpeed_Get

            /// <summary>
            ///     Gets the fan speed.
            /// </summary>
            /// <param name="adapterIndex">Index of the adapter.</param>
            /// <param name="thermalControllerIndex">Index of the thermal controller.</param>
            /// <param name="fanSpeedValue">The fan speed value.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Overdrive5_FanSpeed_Get(int adapterIndex, int thermalControllerIndex,
                IntPtr fanSpeedValue);

            #endregion ADL_Overdrive5_FanSpeed_Get

            #region ADL_Overdrive5_Temperature_Get

            /// <summary>
            ///     Gets the temperature.
            /// </summary>
            /// <param name="adapterIndex">Index of the adapter.</param>
            /// <param name="thermalControllerIndex">Index of the thermal controller.</param>
            /// <param name="temperature">The temperature.</param>
            [DllImport(Atiadlxx_FileName, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int ADL_Overdrive5_Temperature_Get(int adapterIndex, int thermalControllerIndex,
                IntPtr temperature);

            #endregion ADL_Overdrive5_Temperature_Get

            #endregion Methods
        }
    }
}
