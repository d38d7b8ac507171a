// Stand-in for the Torritix Datatypes (the maker's, not to be had here): the network datatypes that the
// plug-in fills, with the properties it sets.
using Google.Protobuf.Collections;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Datatypes
{
    /// <summary>
    /// The physical medium of a network adapter.
    /// </summary>
    public enum PhysicalMedium
    {
        Ethernet,
        WiFi,
        LTE,
        Virtual
    }

    /// <summary>
    /// The machine's power source.
    /// </summary>
    public enum PowerStatus
    {
        AC,
        Battery
    }

    /// <summary>
    /// Static data of a network adapter.
    /// </summary>
    public class NetworkStaticInfo
    {
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string Description { get; set; }
        public string DeviceInstanceId { get; set; }
        public string MACAddress { get; set; }
        public ulong MaxSpeedInBitsPerSecond { get; set; }
        public string AdapterName { get; set; }
        public string DriverINF { get; set; }
        public string DriverProvider { get; set; }
        public string DriverVersion { get; set; }
        public Timestamp DriverDate { get; set; }
        public string DriverName { get; set; }
        public int AdapterIndex { get; set; }
        public string DeviceSystemName { get; set; }
        public bool IsVirtual { get; set; }
        public int MaximumTransmissionUnitInBytes { get; set; }
        public long MaxReceiveSpeedInBitsPerSecond { get; set; }
        public long MaxTransmitSpeedInBitsPerSecond { get; set; }
        public PhysicalMedium PhysicalMedium { get; set; }
        public RepeatedField<string> Capability { get; } = new RepeatedField<string>();
    }

    /// <summary>
    /// Dynamic data of a network adapter.
    /// </summary>
    public class NetworkDynamicInfo
    {
        public bool ConnectionStatus { get; set; }
        public string IPv4Address { get; set; }
        public string IPv4Mask { get; set; }
        public RepeatedField<string> IPv6Address { get; } = new RepeatedField<string>();
        public long NumberOfPacketsSent { get; set; }
        public long NumberOfPacketsReceived { get; set; }
        public long BytesReceived { get; set; }
        public long BytesSent { get; set; }
        public long BytesTotal { get; set; }
        public long NumberOfOutPacketsDiscarded { get; set; }
        public long NumberOfOutPacketsError { get; set; }
        public long NumberOfInPacketsDiscarded { get; set; }
        public long NumberOfInPacketsError { get; set; }
        public bool DHCPEnabled { get; set; }
        public bool IPEnabled { get; set; }
        public bool HasDHCPServer { get; set; }
        public string DHCPServer { get; set; }
        public bool DHCPLeaseObtained { get; set; }
        public long DHCPLeasedTimeInSeconds { get; set; }
        public Timestamp DHCPLeaseObtainedDateTime { get; set; }
        public Timestamp DHCPLeaseExpiryDataTime { get; set; }
        public RepeatedField<string> Gateway { get; } = new RepeatedField<string>();
        public bool WindowsInternetNameServiceAvailability { get; set; }
        public bool PrimaryWindowsInternetNameServiceAvailablity { get; set; }
        public string PrimaryWindowsInternetNameServiceAddress { get; set; }
        public bool SecondaryWindowsInternetNameServiceAvailablity { get; set; }
        public string SecondaryWindowsInternetNameServiceAddress { get; set; }
        public string OtherWindowsInternetNameServiceAddress { get; set; }
        public ulong CurrentSpeedInBps { get; set; }
        public long SpeedInMbps { get; set; }
        public PowerStatus PowerStatus { get; set; }
        public bool RadioOn { get; set; }
    }
}
