using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;
using Utility;

namespace FeatureOwp
{
    /// <summary>
    /// Version 2 script. Added enabled feature decoding.
    /// </summary>
    public partial class OwpScriptV2 : OwpScript
    {
        /// <summary>
        /// Memory bank holding the enabled-feature bitmask; writes to it are bracketed by unlock
        /// and lock.
        /// </summary>
        private const ushort ENABLED_MB = 0x2B00;
        /// <summary>
        /// Byte offset inside the bank where the bitmask starts, for both reads and writes.
        /// </summary>
        private const byte ENABLED_ADDR = 4;
        /// <summary>
        /// Seven bytes give a 56-bit mask in this version; later versions override
        /// FeatureDataLength instead of this constant.
        /// </summary>
        private const byte ENABLED_DATA_LENGTH = 7;
        /// <summary>
        /// Memory bank holding the device password.
        /// </summary>
        private const ushort PWD_MB = 0x2C00;
        private const byte PWD_ADDRESS = 4;
        /// <summary>
        /// Four bytes, read back as one UInt32.
        /// </summary>
        private const byte PWD_DATA_LENGTH = 4;
        private readonly List<FeatureIndex> _featureIndexes;

        /// <summary>
        /// Feature index lists, mapped by what features they correspond to in the feature list.
        /// There are multiple feature lists because legacy (existing) devices code enabled
        /// features differently than newer ones (i.e. DALI).
        /// </summary>
        internal virtual List<FeatureIndex> FeatureIndexes
        { get { return _featureIndexes; } }

        /// <summary>
        /// Data length in bytes.
        /// This enables using the proper length for encoded data.
        /// </summary>
        internal virtual byte FeatureDataLength
        { get { return ENABLED_DATA_LENGTH; } }

        /// <summary>
        /// Enabled features data length, in bits.
        /// <seealso cref="FeatureDataLength"/>
        /// </summary>
        internal virtual byte FeatureBitCount
        { get { return (byte)(FeatureDataLength * 8); } }


        /// <summary>
        /// Both banks are reported because this script unlocks and writes each of them.
        /// </summary>
        public override List<UInt16> UsedMemoryBanks()
        {
            return new List<ushort> { ENABLED_MB, PWD_MB };
        }

        public void ReadEnabledFeatures(NetworkNode node)
        {
            // Cached rows are dropped before the read is queued, so no earlier result stays
            // visible while the read is pending.
            FeatureData[FeatureSet.Owp.EnabledFeatures].Clear();

            QueueAction(() => ReadEnabledData(node),
                FeatureSet.Owp.EnabledFeatures, ReadWriteStatus.Read, node);
        }

        /// <summary>
        /// For manual (not from network scan verification) changes to enabled features.
        /// </summary>
        /// <param name="features"></param>
        /// <param name="node"></param>
        public void WriteEnabledFeatures(List<OwpFeature> features, NetworkNode node)
        {
            // We clear this since the OWP write method doesn't emit a message containing
            // the actual enabled features.
            FeatureData[FeatureSet.Owp.EnabledFeatures].Clear();

            // The lambda captures the caller's list, so any change to it before the action runs is
            // included in what gets written.
            QueueAction(() => WriteEnabledData(features, node),
                FeatureSet.Owp.EnabledFeatures, ReadWriteStatus.Write, node);
        }


        protected override void ReadPasswordData(NetworkNode node)
        {
            // The read sits between unlock and lock; the lock is issued right after the read is
            // requested, without waiting for HandlePasswordData.
            UnlockMemoryBank(PWD_MB, node);
            ReadMemoryBank(PWD_MB, PWD_ADDRESS, PWD_DATA_LENGTH, HandlePasswordData, node);
            LockMemoryBank(PWD_MB, node);
        }

        protected override void WritePasswordData(byte[] password, NetworkNode node,
            bool allowEnabledWrite)
        {
            // The enabled-write flag is not used here; V2 always writes the password at the same
            // fixed bank and offset.
            WritePasswordValues(password, node, PWD_MB, PWD_ADDRESS);
        }

        /// <summary>
        /// Reads only Data[0..3]; the message must carry at least PWD_DATA_LENGTH bytes.
        /// </summary>
        protected override void HandlePasswordData(CommunicationMessage message)
        {
            // Password is stored in reverse byte order. Reversal needed.
            var pwdData = new byte[PWD_DATA_LENGTH];
            // Example: bytes 01 02 03 04 on the wire become 04 03 02 01 before conversion.
            pwdData[0] = message.Data[3];
            pwdData[1] = message.Data[2];
            pwdData[2] = message.Data[1];
            pwdData[3] = message.Data[0];

            // The device is little endian. If the platform is big endian we will need
            // to account for that because the conversion tools use a generic algorithm.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(pwdData);

            // On a little-endian host, the bytes 04 03 02 01 from the example above give
            // 0x01020304.
            StorePasswordData(BitConverter.ToUInt32(pwdData, 0));
        }


        void ReadEnabledData(NetworkNode node)
        {
            // The read length follows FeatureDataLength, so derived versions read their longer
            // mask without overriding this method.
            ReadMemoryBank(ENABLED_MB, ENABLED_ADDR, FeatureDataLength, HandleEnabledData, node);
        }

        /// <summary>
        /// Builds the mask from the selected features and writes it; all other bits are written as
        /// zero, not kept from the device.
        /// </summary>
        void WriteEnabledData(List<OwpFeature> enabledFeatures, NetworkNode node)
        {
            // The buffer and the BitArray match in size, FeatureDataLength bytes and
            // FeatureBitCount bits, so CopyTo fills the buffer exactly.
            var enabledData = new byte[FeatureDataLength];
            var bits = new BitArray(FeatureBitCount);

            // For each of our enabled features
            foreach (var enabledFeature in enabledFeatures)
            {
                // Find indexes for this feature, silently ignore if not found.
                var fi = FeatureIndexes.FirstOrDefault(f => f.FeatureIds.Contains(enabledFeature.FeatureId));
                // Unselected features leave their bits cleared. One feature ID can match only the
                // first FeatureIndex entry that lists it.
                if (fi == null || !enabledFeature.Selected)
                    continue;

                // For each bit this feature corresponds to, set that index in our array of bits.
                foreach (var bitIndex in fi.Indexes)
                {
                    // Set 'enabled' state for this bit
                    bits[bitIndex] = true;
                }
            }

            // Copy packed bits to byte array for OWP
            bits.CopyTo(enabledData, 0);

            // If no feature is selected, the password is cleared as well; see
            // WriteEnabledFeatures.
            WriteEnabledFeatures(enabledData, node, enabledFeatures.Any(x => x.Selected));
        }

        /// <summary>
        /// Decodes a read mask into feature IDs and stores them as a single row.
        /// </summary>
        void HandleEnabledData(CommunicationMessage message)
        {
            var newFeatures = new List<string>();
            // BitArray takes bit 0 from the least significant bit of Data[0]; e.g. index 9 is bit
            // 1 of Data[1].
            var bits = new BitArray(message.Data);
            foreach (var fi in FeatureIndexes)
            {
                // A feature counts as enabled only when every one of its bits is set. An empty
                // Indexes array counts as enabled.
                bool enabled = true;
                foreach (var bitIndex in fi.Indexes)
                {
                    // An index beyond the received data length throws.
                    enabled &= bits[bitIndex];
                }

                if (enabled)
                    newFeatures.AddRange(fi.FeatureIds);
            }

            StoreEnabledFeatures(newFeatures);
        }

        /// <summary>
        /// The mask is written first; clearing the password only runs after that.
        /// </summary>
        void WriteEnabledFeatures(byte[] enabledData, NetworkNode node, bool enabled)
        {
            UnlockMemoryBank(ENABLED_MB, node);
            WriteMemoryBank(ENABLED_MB, ENABLED_ADDR, enabledData, node);
            LockMemoryBank(ENABLED_MB, node);

            if (!enabled)
            {
                // An all-zero password is written when the call passes enabled as false.
                UnlockMemoryBank(PWD_MB, node);
                WriteMemoryBank(PWD_MB, PWD_ADDRESS,
                    new byte[PWD_DATA_LENGTH], node);
                LockMemoryBank(PWD_MB, node);
            }
        }

        void StoreEnabledFeatures(List<string> features)
        {
            // The whole ID list goes into one row as a single column value.
            FeatureData[FeatureSet.Owp.EnabledFeatures].Rows
                .Add(new object[] { features });
        }

        /// <summary>
        /// Structure to hold a feature's enable state indexes.
        /// </summary>
        internal class FeatureIndex
        {
            /// <summary>
            /// Feature's properties' associated enabled bit indexes.
            /// </summary>
            private int[] _indexes;
            /// <summary>
            /// Feature's corresponding feature ids.
            /// </summary>
            private string[] _featureIds;


            /// <summary>
            /// Indexes are bit positions in the mask, counted from the least significant bit of
            /// byte 0.
            /// </summary>
            internal FeatureIndex(int[] indexes, string[] featureIds)
            {
                this.Indexes = indexes;
                this.FeatureIds = featureIds;
            }


            internal int[] Indexes { get { return _indexes; }
                set { _indexes = value; } }
            internal string[] FeatureIds { get { return _featureIds; }
                set { _featureIds = value; } }
        }
    }
}
