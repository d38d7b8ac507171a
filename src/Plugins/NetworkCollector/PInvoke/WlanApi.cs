using System;
using System.Runtime.InteropServices;

namespace Torritix.TechHub.Plugins.PInvoke
{
    /// <summary>
    /// The wlanapi.dll functions and types, with Windows' wlanapi.h layouts, that <see cref="WlanClient"/> calls.
    /// </summary>
    public static class WlanApi
    {
        private const string WlanApiDll = "wlanapi.dll";

        /// <summary>
        /// WLAN_INTF_OPCODE: what to query on an interface.
        /// </summary>
        public enum WlanIntfOpcode : uint
        {
            RadioState = 4
        }

        /// <summary>
        /// DOT11_RADIO_STATE.
        /// </summary>
        public enum Dot11RadioState : uint
        {
            Unknown = 0,
            On = 1,
            Off = 2
        }

        /// <summary>
        /// WLAN_INTERFACE_INFO: an interface's GUID, description and state.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanInterfaceInfo
        {
            public Guid InterfaceGuid;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string InterfaceDescription;

            public uint InterfaceState;
        }

        /// <summary>
        /// The header of WLAN_INTERFACE_INFO_LIST, which its items follow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanInterfaceInfoListHeader
        {
            public uint NumberOfItems;
            public uint Index;
        }

        /// <summary>
        /// WLAN_PHY_RADIO_STATE.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanPhyRadioState
        {
            public uint PhyIndex;
            public Dot11RadioState Dot11SoftwareRadioState;
            public Dot11RadioState Dot11HardwareRadioState;
        }

        /// <summary>
        /// WLAN_RADIO_STATE: the radio states of an interface's PHYs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanRadioState
        {
            public uint NumberOfPhys;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public WlanPhyRadioState[] PhyRadioState;
        }

        [DllImport(WlanApiDll)]
        public static extern uint WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport(WlanApiDll)]
        public static extern uint WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

        [DllImport(WlanApiDll)]
        public static extern uint WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport(WlanApiDll)]
        public static extern uint WlanQueryInterface(IntPtr clientHandle, ref Guid interfaceGuid, WlanIntfOpcode opCode, IntPtr reserved,
                                                     out uint dataSize, ref IntPtr data, IntPtr opCodeValueType);

        [DllImport(WlanApiDll)]
        public static extern void WlanFreeMemory(IntPtr memory);
    }
}
