// Stand-in for a lighting driver on the bus (a device, not rebuilt here): memory banks of 256
// zeroed bytes, each locked until it is unlocked, and the feature ids it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceLayerInterface;
using NetworkLayout;

namespace CommLayer
{
    public class DriverStandIn : ICommunicationManager, IDeviceProperties
    {
        private readonly Dictionary<ushort, byte[]> _banks = new Dictionary<ushort, byte[]>();
        private readonly HashSet<ushort> _unlocked = new HashSet<ushort>();

        public DriverStandIn(params string[] featureIds)
        {
            FeatureIds = featureIds;
        }

        public IReadOnlyList<string> FeatureIds { get; }

        /// <summary>
        /// The bank's bytes, made zeroed when first asked for.
        /// </summary>
        public byte[] Bank(ushort bank)
        {
            if (!_banks.TryGetValue(bank, out var bytes))
            {
                _banks[bank] = bytes = new byte[256];
            }
            return bytes;
        }

        public void UnlockMemoryBank(ushort bank, NetworkNode node)
        {
            _unlocked.Add(bank);
        }

        public void LockMemoryBank(ushort bank, NetworkNode node)
        {
            _unlocked.Remove(bank);
        }

        public byte[] ReadMemoryBank(ushort bank, int address, int length, NetworkNode node)
        {
            return Bank(bank).Skip(address).Take(length).ToArray();
        }

        public void WriteMemoryBank(ushort bank, int address, byte[] data, NetworkNode node)
        {
            if (!_unlocked.Contains(bank))
            {
                throw new InvalidOperationException($"Memory bank 0x{bank:X4} is locked.");
            }
            data.CopyTo(Bank(bank), address);
        }
    }
}
