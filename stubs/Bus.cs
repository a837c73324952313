// Stand-in for the host's CommLayer, CommLayerInterface, NetworkLayout and DeviceLayerInterface
// assemblies: the bus types that src/ calls.
using System.Collections.Generic;
using NetworkLayout;

namespace CommLayer
{
    /// <summary>
    /// The bank operations of one driver on the bus.
    /// </summary>
    public interface ICommunicationManager
    {
        void UnlockMemoryBank(ushort bank, NetworkNode node);

        void LockMemoryBank(ushort bank, NetworkNode node);

        byte[] ReadMemoryBank(ushort bank, int address, int length, NetworkNode node);

        void WriteMemoryBank(ushort bank, int address, byte[] data, NetworkNode node);
    }
}

namespace CommLayerInterface
{
    public class CommunicationMessage
    {
        public byte[] Data { get; set; }
    }

    public enum ReadWriteStatus
    {
        ReadInProgress,
        WriteInProgress,
        Read,
        Write
    }
}

namespace NetworkLayout
{
    /// <summary>
    /// A node on the bus; nothing of it is called.
    /// </summary>
    public class NetworkNode
    {
    }
}

namespace DeviceLayerInterface
{
    public interface IDeviceProperties
    {
        IReadOnlyList<string> FeatureIds { get; }
    }
}
