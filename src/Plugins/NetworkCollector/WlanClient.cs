/*
 * Wraps a native WLAN client handle to list wireless interfaces and read each one's radio state.
 * The constructor opens the handle, and Interfaces copies the native interface list into
 * WlanInterface objects that keep a reference to this client. RadioState then queries through that
 * client's handle. The handle is released on disposal, so interfaces must be queried before the
 * client is disposed. Native failures are logged and give null or a default value instead of an
 * exception.
 */
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using System;
using System.Runtime.InteropServices;
using static Torritix.TechHub.Plugins.PInvoke.WlanApi;

namespace Torritix.TechHub.Plugins
{
    public class WlanClient : IDisposable
    {
        /// <summary>
        /// Dispose is an explicit interface member, so it is reached only through a using statement
        /// or an IDisposable reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            GC.SuppressFinalize(this);
            Close();
        }

        private void Close()
        {
            // Resetting the handle to zero after closing makes a second Close do nothing.
            if (_clientHandle != IntPtr.Zero)
            {
                // Close WLAN client handle.
                WlanCloseHandle(_clientHandle, IntPtr.Zero);
                _clientHandle = IntPtr.Zero;
            }
        }

        private readonly IDtpLog _log;
        private readonly uint _negotiatedVersion;
        private IntPtr _clientHandle = IntPtr.Zero;

        public class WlanInterface
        {
            private readonly WlanClient _wlanclient;

            /// <summary>
            /// Interface GUID and friendly description.
            /// </summary>
            public WlanInterfaceInfo InterfaceInfo;

            internal WlanInterface(WlanClient client, WlanInterfaceInfo info)
            {
                _wlanclient = client;
                InterfaceInfo = info;
            }

            /// <summary>
            /// Returns PHY radio state for all PHYs on the interface.
            /// </summary>
            public WlanRadioState RadioState
            {
                get
                {
                    IntPtr ptrToRadioState = IntPtr.Zero;
                    IntPtr opCodeValueType = IntPtr.Zero;
                    uint dataSize = 0;

                    // Each read of RadioState is a new native query, so repeated reads can return
                    // different states.
                    var result = WlanQueryInterface(_wlanclient._clientHandle, ref InterfaceInfo.InterfaceGuid, WlanIntfOpcode.RadioState,
                                       IntPtr.Zero, out dataSize, ref ptrToRadioState, opCodeValueType);
                    if (result != 0)
                    {
                        _wlanclient._log.Error("Failure during the collection of Network information.").Debug($"Failed to query the radio state, error = {result}");
                        return default;
                    }

                    // The structure is copied out of native memory before the buffer is freed, so
                    // the returned value no longer depends on that buffer.
                    var radioState = (WlanRadioState)Marshal.PtrToStructure(ptrToRadioState, typeof(WlanRadioState));
                    WlanFreeMemory(ptrToRadioState); // Never forget to cleanup

                    return radioState;
                }
            }
        }

        public WlanClient(IDtpLog log)
        {
            _log = log;
            // Requests client version 1. A non-zero result is only logged, and later calls use
            // whatever handle value was returned.
            uint result = WlanOpenHandle(1u, IntPtr.Zero, out _negotiatedVersion, out _clientHandle);
            if (result != 0)
            {
                _log.Error("Failure during the collection of Network information.").Debug($"Failed to obtain handle for wireless connection information, error = {result}");
            }
        }

        /// <summary>
        /// Enumerates WLAN interfaces.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get
            {
                IntPtr ptrToInterfaceList;
                var result = WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out ptrToInterfaceList);
                if (result != 0)
                {
                    _log.Error("Failure during the collection of Network information.").Debug($"Failed to enumerates WLAN interfaces, error = {result}");
                    return null;
                }

                try
                {
                    var list = (WlanInterfaceInfoListHeader)Marshal.PtrToStructure(ptrToInterfaceList, typeof(WlanInterfaceInfoListHeader));
                    // Interface entries sit directly after the list header in the same buffer, so
                    // the pointer starts past the header and moves on by one entry size per item.
                    var ptrToInterface = ptrToInterfaceList.ToInt64() + Marshal.SizeOf(list);

                    var interfaceInfos = new WlanInterface[list.NumberOfItems];
                    for (int i = 0; i < list.NumberOfItems; i++)
                    {
                        var interfaceInfo = (WlanInterfaceInfo)Marshal.PtrToStructure(new IntPtr(ptrToInterface), typeof(WlanInterfaceInfo));
                        interfaceInfos[i] = new WlanInterface(this, interfaceInfo);
                        ptrToInterface += Marshal.SizeOf(interfaceInfo);
                    }

                    return interfaceInfos;
                }
                finally
                {
                    // The buffer is freed even if marshaling fails; the WlanInterface objects hold
                    // copied structures, so they stay usable afterwards.
                    WlanFreeMemory(ptrToInterfaceList); // Free memory on clean up
                }
            }
        }
    }
}
