/*
 * Loads the native ADL entry points lazily and picks a bitness-specific implementation.
 * GetInstance queries WMI for the processor address width and returns an ADL64 or ADL32 subclass.
 * That subclass supplies the Exists_ADLLibrary check and one Import_ method per entry point. Each
 * internal property resolves its delegate on first access and caches it. Later reads return that
 * cached value, which is null when the export was absent, so callers test for null before
 * invoking. The constants give buffer sizes and return codes shared with the marshaled structs and
 * with GPUMetricDataProvider.
 */
using LANLETRA.PerformanceMonitor.Common;
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
	internal abstract class ADLBase
	{
		/// <summary>
		/// Used as SizeConst for the inline strings of the marshaled structs, so changing it
		/// changes each record's size and field offsets.
		/// </summary>
		internal const int ADL_MAX_PATH = 256;
		internal const int ADL_MAX_ADAPTERS = 40;
		internal const int ADL_MAX_DISPLAYS = 40;
		internal const int ADL_MAX_DEVICENAME = 32;
		/// <summary>
		/// Native calls are compared against exactly this value, so any other return, positive or
		/// negative, counts as failure in the callers.
		/// </summary>
		internal const int ADL_SUCCESS = 0;
		internal const int ADL_FAIL = -1;
		internal const int ADL_DRIVER_OK = 0;
		internal const int ADL_MAX_GLSYNC_PORTS = 8;
		internal const int ADL_MAX_GLSYNC_PORT_LEDS = 8;
		internal const int ADL_MAX_NUM_DISPLAYMODES = 1024;

		/// <summary>
		/// Allocation callback handed to ADL_Main_Control_Create; it returns a block from the COM
		/// task allocator, so any release of that block must use the matching CoTaskMem free.
		/// </summary>
		private static IntPtr ADL_Main_Memory_Alloc_(int size)
		{
			IntPtr IntPointer = Marshal.AllocCoTaskMem(size);
			return IntPointer;
		}
		/// <summary>
		/// The delegate sits in a static field, so it stays reachable for the life of the process
		/// and the garbage collector cannot reclaim it while native code still holds the callback.
		/// </summary>
		internal static ADL_Main_Memory_Alloc ADL_Main_Memory_Alloc = ADL_Main_Memory_Alloc_;

		#region ADL Imports
		/// <summary>
		/// The same pattern repeats for every entry point below: a private cache, a getter and a
		/// _Check flag. The flag is set before the import is tried, so the lookup runs at most once
		/// per instance. If the export is missing or the import throws, later reads return null
		/// without trying again.
		/// </summary>
		private ADL_Main_Control_Create ADL_Main_Control_Create_;
		internal ADL_Main_Control_Create ADL_Main_Control_Create
		{
			get
			{
				if (!ADL_Main_Control_Create_Check && ADL_Main_Control_Create_ == null)
				{
					ADL_Main_Control_Create_Check = true;
					if (Exists_ADLLibrary("ADL_Main_Control_Create"))
					{
						ADL_Main_Control_Create_ = Import_ADL_Main_Control_Create();
					}
				}
				return ADL_Main_Control_Create_;
			}
		}
		/// <summary>
		/// The flag is per instance, so a new ADLBase from GetInstance probes the library afresh.
		/// </summary>
		private bool ADL_Main_Control_Create_Check;

		private ADL_Main_Control_Destroy ADL_Main_Control_Destroy_;
		internal ADL_Main_Control_Destroy ADL_Main_Control_Destroy
		{
			get
			{
				if (!ADL_Main_Control_Destroy_Check && ADL_Main_Control_Destroy_ == null)
				{
					ADL_Main_Control_Destroy_Check = true;
					if (Exists_ADLLibrary("ADL_Main_Control_Destroy"))
					{
						ADL_Main_Control_Destroy_ = Import_ADL_Main_Control_Destroy();
					}
				}
				return ADL_Main_Control_Destroy_;
			}
		}
		private bool ADL_Main_Control_Destroy_Check;

		private ADL_Adapter_NumberOfAdapters_Get ADL_Adapter_NumberOfAdapters_Get_;
		internal ADL_Adapter_NumberOfAdapters_Get ADL_Adapter_NumberOfAdapters_Get
		{
			get
			{
				if (!ADL_Adapter_NumberOfAdapters_Get_Check && ADL_Adapter_NumberOfAdapters_Get_ == null)
				{
					ADL_Adapter_NumberOfAdapters_Get_Check = true;
					if (Exists_ADLLibrary("ADL_Adapter_NumberOfAdapters_Get"))
					{
						ADL_Adapter_NumberOfAdapters_Get_ = Import_ADL_Adapter_NumberOfAdapters_Get();
					}
				}
				return ADL_Adapter_NumberOfAdapters_Get_;
			}
		}
		private bool ADL_Adapter_NumberOfAdapters_Get_Check;

		private ADL_Adapter_AdapterInfo_Get ADL_Adapter_AdapterInfo_Get_;
		internal ADL_Adapter_AdapterInfo_Get ADL_Adapter_AdapterInfo_Get
		{
			get
			{
				if (!ADL_Adapter_AdapterInfo_Get_Check && ADL_Adapter_AdapterInfo_Get_ == null)
				{
					ADL_Adapter_AdapterInfo_Get_Check = true;
					if (Exists_ADLLibrary("ADL_Adapter_AdapterInfo_Get"))
					{
						ADL_Adapter_AdapterInfo_Get_ = Import_ADL_Adapter_AdapterInfo_Get();
					}
				}
				return ADL_Adapter_AdapterInfo_Get_;
			}
		}
		private bool ADL_Adapter_AdapterInfo_Get_Check;

		private ADL_Adapter_MemoryInfo2_Get ADL_Adapter_MemoryInfo2_Get_;
		internal ADL_Adapter_MemoryInfo2_Get ADL_Adapter_MemoryInfo2_Get
		{
			get
			{
				if (!ADL_Adapter_MemoryInfo2_Get_Check && ADL_Adapter_MemoryInfo2_Get_ == null)
				{
					ADL_Adapter_MemoryInfo2_Get_Check = true;
					if (Exists_ADLLibrary("ADL_Adapter_MemoryInfo2_Get"))
					{
						ADL_Adapter_MemoryInfo2_Get_ = Import_ADL_Adapter_MemoryInfo2_Get();
					}
				}
				return ADL_Adapter_MemoryInfo2_Get_;
			}
		}
		private bool ADL_Adapter_MemoryInfo2_Get_Check;

		private ADL_Overdrive5_ODParameters_Get ADL_Overdrive5_ODParameters_Get_;
		internal ADL_Overdrive5_ODParameters_Get ADL_Overdrive5_ODParameters_Get
		{
			get
			{
				if (!ADL_Overdrive5_ODParameters_Get_Check && ADL_Overdrive5_ODParameters_Get_ == null)
				{
					ADL_Overdrive5_ODParameters_Get_Check = true;
					if (Exists_ADLLibrary("ADL_Overdrive5_ODParameters_Get"))
					{
						ADL_Overdrive5_ODParameters_Get_ = Import_ADL_Overdrive5_ODParameters_Get();
					}
				}
				return ADL_Overdrive5_ODParameters_Get_;
			}
		}
		private bool ADL_Overdrive5_ODParameters_Get_Check;

		private ADL_Overdrive5_CurrentActivity_Get ADL_Overdrive5_CurrentActivity_Get_;
		internal ADL_Overdrive5_CurrentActivity_Get ADL_Overdrive5_CurrentActivity_Get
		{
			get
			{
				if (!ADL_Overdrive5_CurrentActivity_Get_Check && ADL_Overdrive5_CurrentActivity_Get_ == null)
				{
					ADL_Overdrive5_CurrentActivity_Get_Check = true;
					if (Exists_ADLLibrary("ADL_Overdrive5_CurrentActivity_Get"))
					{
						ADL_Overdrive5_CurrentActivity_Get_ = Import_ADL_Overdrive5_CurrentActivity_Get();
					}
				}
				return ADL_Overdrive5_CurrentActivity_Get_;
			}
		}
		private bool ADL_Overdrive5_CurrentActivity_Get_Check;

		private ADL_Overdrive5_FanSpeed_Get ADL_Overdrive5_FanSpeed_Get_;
		internal ADL_Overdrive5_FanSpeed_Get ADL_Overdrive5_FanSpeed_Get
		{
			get
			{
				if (!ADL_Overdrive5_FanSpeed_Get_Check && ADL_Overdrive5_FanSpeed_Get_ == null)
				{
					ADL_Overdrive5_FanSpeed_Get_Check = true;
					if (Exists_ADLLibrary("ADL_Overdrive5_FanSpeed_Get"))
					{
						ADL_Overdrive5_FanSpeed_Get_ = Import_ADL_Overdrive5_FanSpeed_Get();
					}
				}
				return ADL_Overdrive5_FanSpeed_Get_;
			}
		}
		private bool ADL_Overdrive5_FanSpeed_Get_Check;

		private ADL_Overdrive5_Temperature_Get ADL_Overdrive5_Temperature_Get_;
		internal ADL_Overdrive5_Temperature_Get ADL_Overdrive5_Temperature_Get
		{
			get
			{
				if (!ADL_Overdrive5_Temperature_Get_Check && ADL_Overdrive5_Temperature_Get_ == null)
				{
					ADL_Overdrive5_Temperature_Get_Check = true;
					if (Exists_ADLLibrary("ADL_Overdrive5_Temperature_Get"))
					{
						ADL_Overdrive5_Temperature_Get_ = Import_ADL_Overdrive5_Temperature_Get();
					}
				}
				return ADL_Overdrive5_Temperature_Get_;
			}
		}
		private bool ADL_Overdrive5_Temperature_Get_Check;

		#endregion

		#region Instantiation

		/// <summary>
		/// Chooses ADL64 only when the reported address width is exactly 64 and the process itself
		/// is 64-bit. Any other value, including 0 when the query returns no rows, or a 32-bit
		/// process selects ADL32. A WMI failure assumes a 64-bit Windows.
		/// </summary>
		public static ADLBase GetInstance()
		{
			ADLBase instance = null;
			bool is64BitOperatingSystem = false;

			try
			{
				string identifier1 = "Win32_Processor";
				string identifier2 = "AddressWidth";
				// Produces "SELECT AddressWidth FROM Win32_Processor", which yields one row per
				// Win32_Processor instance.
				string query = string.Format("SELECT {0} FROM {1}", identifier2, identifier1);

				ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
				ManagementObjectCollection outputs = searcher.Get();
				ushort discoveredAddressWidth = 0;
				// Each row overwrites the previous value, so with several processor rows the last
				// one decides.
				foreach (ManagementObject output in outputs)
				{
					// Unboxing to ushort throws if the property is null or of another type. That
					// exception lands in the catch below, which takes the 64-bit path.
					discoveredAddressWidth = (ushort)output[identifier2];
				}

				searcher.Dispose();
				outputs.Dispose();
				is64BitOperatingSystem = (discoveredAddressWidth == 64);
			}
			catch (Exception ex)
			{
				string messageLine1 = "LANLETRA.PerformanceMonitor.DataProvider.ADLBase.GetInstance method failed to determine the installed Microsoft Windows platform. By default, this data provider will assume the installed version is 64-bit.";
				Settings.Logger.Error(string.Format("{0}\n{1}", messageLine1, ex.ToString()));
				is64BitOperatingSystem = true;
			}

			// A 32-bit process on 64-bit Windows still gets ADL32, because a process can load only
			// native libraries of its own bitness.
			if (is64BitOperatingSystem && Environment.Is64BitProcess)
			{
				instance = new ADL64();
			}
			else
			{
				instance = new ADL32();
			}

			return instance;
		}

		#endregion

		/// <summary>
		/// Each subclass returns a delegate bound to its own library's export. These are called
		/// only from the matching property getter, after Exists_ADLLibrary returned true.
		/// </summary>
		protected abstract ADL_Main_Control_Create Import_ADL_Main_Control_Create();
		protected abstract ADL_Main_Control_Destroy Import_ADL_Main_Control_Destroy();
		protected abstract ADL_Adapter_NumberOfAdapters_Get Import_ADL_Adapter_NumberOfAdapters_Get();
		protected abstract ADL_Adapter_AdapterInfo_Get Import_ADL_Adapter_AdapterInfo_Get();
		protected abstract ADL_Adapter_MemoryInfo2_Get Import_ADL_Adapter_MemoryInfo2_Get();
		protected abstract ADL_Overdrive5_ODParameters_Get Import_ADL_Overdrive5_ODParameters_Get();
		protected abstract ADL_Overdrive5_CurrentActivity_Get Import_ADL_Overdrive5_CurrentActivity_Get();
		protected abstract ADL_Overdrive5_FanSpeed_Get Import_ADL_Overdrive5_FanSpeed_Get();
		protected abstract ADL_Overdrive5_Temperature_Get Import_ADL_Overdrive5_Temperature_Get();
		/// <summary>
		/// Reports whether the named export can be found; false leaves the matching property null
		/// for the life of the instance.
		/// </summary>
		protected abstract bool Exists_ADLLibrary(string name);
	}
}
