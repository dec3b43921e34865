/*
 * Stand-in for the graphics driver's ADL library (atiadlxx.dll, atiadlxy.dll) and for kernel32's
 * GetModuleHandle, for running the monitor where there is no such driver. The build compiles it
 * with gcc under both library names. It exports only what the monitor calls and reports fixed
 * adapters: an integrated one on bus 0 and a discrete one on bus 1, an adapter of another vendor,
 * and a second entry of the discrete card. Activity changes from call to call; the integrated
 * adapter has no fan speed reading.
 */
#include <string.h>

#define ADL_OK 0
#define ADL_ERR -1
#define ADL_MAX_PATH 256

typedef struct {
    int Size, AdapterIndex;
    char UDID[ADL_MAX_PATH];
    int BusNumber, DriverNumber, FunctionNumber, VendorID;
    char AdapterName[ADL_MAX_PATH], DisplayName[ADL_MAX_PATH];
    int Present, Exist;
    char DriverPath[ADL_MAX_PATH], DriverPathExt[ADL_MAX_PATH], PNPString[ADL_MAX_PATH];
    int OSDisplayIndex;
} AdapterInfo;

typedef struct {
    long long MemorySize;
    char MemoryType[ADL_MAX_PATH];
    long long MemoryBandwidth, InvisibleMemorySize, VisibleMemorySize;
} MemoryInfo2;

typedef struct { int Min, Max, Step; } ParameterRange;

typedef struct {
    int Size, NumberOfPerformanceLevels, ActivityReportingSupported, DiscretePerformanceLevels, Reserved;
    ParameterRange EngineClock, MemoryClock, Vddc;
} ODParameters;

typedef struct {
    int Size, EngineClock, MemoryClock, Vddc, ActivityPercent, CurrentPerformanceLevel, CurrentBusSpeed,
        CurrentBusLanes, MaximumBusLanes, Reserved;
} PMActivity;

typedef struct { int Size, SpeedType, FanSpeed, Flags; } FanSpeedValue;

typedef struct { int Size, Temperature; } Temperature;

/* Clocks in units of 10 kHz; memory size in MB; a negative fan speed is not supported. */
struct adapter {
    int bus, vendor;
    const char *udid, *name, *memoryType;
    int engineClock, memoryClock, maxEngineClock, maxMemoryClock, baseActivity, fanSpeed, temperature;
    long long memorySize;
};

static const struct adapter adapters[] = {
    { 0, 1002, "PCI_VEN_1002&DEV_9641&SUBSYS_00000000&REV_00", "LANLETRA Radeon HD 6550D", "DDR3",
      60000, 80000, 60000, 80000, 10, -1, 45, 512 },
    { 1, 1002, "PCI_VEN_1002&DEV_6760&SUBSYS_00000000&REV_00", "LANLETRA Radeon HD 6670", "GDDR5",
      85000, 120000, 90000, 125000, 50, 2200, 60, 1024 },
    { 2, 4318, "PCI_VEN_10DE&DEV_0DE1&SUBSYS_00000000&REV_00", "Other Vendor Adapter", "GDDR3",
      50000, 90000, 50000, 90000, 20, 1800, 50, 1024 },
    { 1, 1002, "PCI_VEN_1002&DEV_6760&SUBSYS_00000000&REV_00", "LANLETRA Radeon HD 6670", "GDDR5",
      85000, 120000, 90000, 125000, 50, 2200, 60, 1024 },
};

#define ADAPTER_COUNT ((int)(sizeof(adapters) / sizeof(adapters[0])))

static const char *const functions[] = {
    "ADL_Main_Control_Create", "ADL_Main_Control_Destroy", "ADL_Adapter_NumberOfAdapters_Get",
    "ADL_Adapter_AdapterInfo_Get", "ADL_Adapter_MemoryInfo2_Get", "ADL_Overdrive5_ODParameters_Get",
    "ADL_Overdrive5_CurrentActivity_Get", "ADL_Overdrive5_FanSpeed_Get", "ADL_Overdrive5_Temperature_Get",
};

static int activityCalls[ADAPTER_COUNT];
static int moduleHandle;

void *GetModuleHandle(const char *moduleName)
{
    if (moduleName && (strcmp(moduleName, "atiadlxx.dll") == 0 || strcmp(moduleName, "atiadlxy.dll") == 0))
        return &moduleHandle;
    return 0;
}

int ADL_Main_Control_IsFunctionValid(void *module, const char *procName)
{
    (void)module;
    for (unsigned i = 0; i < sizeof(functions) / sizeof(functions[0]); i++)
        if (strcmp(functions[i], procName) == 0)
            return 1;
    return 0;
}

int ADL_Main_Control_Create(void *(*callback)(int), int enumConnectedAdapters)
{
    (void)callback;
    (void)enumConnectedAdapters;
    return ADL_OK;
}

int ADL_Main_Control_Destroy(void)
{
    return ADL_OK;
}

int ADL_Adapter_NumberOfAdapters_Get(int *numAdapters)
{
    *numAdapters = ADAPTER_COUNT;
    return ADL_OK;
}

int ADL_Adapter_AdapterInfo_Get(AdapterInfo *info, int inputSize)
{
    int count = inputSize / (int)sizeof(AdapterInfo);
    memset(info, 0, inputSize);
    for (int i = 0; i < ADAPTER_COUNT && i < count; i++) {
        info[i].Size = sizeof(AdapterInfo);
        info[i].AdapterIndex = i;
        strcpy(info[i].UDID, adapters[i].udid);
        info[i].BusNumber = adapters[i].bus;
        info[i].VendorID = adapters[i].vendor;
        strcpy(info[i].AdapterName, adapters[i].name);
        strcpy(info[i].DisplayName, adapters[i].name);
        info[i].Present = 1;
        info[i].Exist = 1;
    }
    return ADL_OK;
}

int ADL_Adapter_MemoryInfo2_Get(int adapterIndex, MemoryInfo2 *memoryInfo)
{
    if (adapterIndex < 0 || adapterIndex >= ADAPTER_COUNT)
        return ADL_ERR;
    memset(memoryInfo, 0, sizeof(MemoryInfo2));
    memoryInfo->MemorySize = adapters[adapterIndex].memorySize * 1024 * 1024;
    strcpy(memoryInfo->MemoryType, adapters[adapterIndex].memoryType);
    return ADL_OK;
}

int ADL_Overdrive5_ODParameters_Get(int adapterIndex, ODParameters *parameters)
{
    if (adapterIndex < 0 || adapterIndex >= ADAPTER_COUNT)
        return ADL_ERR;
    memset(parameters, 0, sizeof(ODParameters));
    parameters->Size = sizeof(ODParameters);
    parameters->ActivityReportingSupported = 1;
    parameters->EngineClock.Max = adapters[adapterIndex].maxEngineClock;
    parameters->MemoryClock.Max = adapters[adapterIndex].maxMemoryClock;
    return ADL_OK;
}

/* The activity cycles through ten values above the adapter's base, one step a call. */
int ADL_Overdrive5_CurrentActivity_Get(int adapterIndex, PMActivity *activity)
{
    if (adapterIndex < 0 || adapterIndex >= ADAPTER_COUNT)
        return ADL_ERR;
    memset(activity, 0, sizeof(PMActivity));
    activity->Size = sizeof(PMActivity);
    activity->EngineClock = adapters[adapterIndex].engineClock;
    activity->MemoryClock = adapters[adapterIndex].memoryClock;
    activity->ActivityPercent = adapters[adapterIndex].baseActivity + activityCalls[adapterIndex]++ % 10;
    return ADL_OK;
}

int ADL_Overdrive5_FanSpeed_Get(int adapterIndex, int thermalControllerIndex, FanSpeedValue *fanSpeedValue)
{
    (void)thermalControllerIndex;
    if (adapterIndex < 0 || adapterIndex >= ADAPTER_COUNT || adapters[adapterIndex].fanSpeed < 0)
        return ADL_ERR;
    fanSpeedValue->FanSpeed = adapters[adapterIndex].fanSpeed;
    return ADL_OK;
}

int ADL_Overdrive5_Temperature_Get(int adapterIndex, int thermalControllerIndex, Temperature *temperature)
{
    (void)thermalControllerIndex;
    if (adapterIndex < 0 || adapterIndex >= ADAPTER_COUNT)
        return ADL_ERR;
    temperature->Temperature = adapters[adapterIndex].temperature;
    return ADL_OK;
}
