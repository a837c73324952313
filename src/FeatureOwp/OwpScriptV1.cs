/*
 * Implements OWP for devices that keep a one-byte enabled flag at ENABLED_MB and a four-byte
 * password at PWD_MB, and adds an enabled table next to the base password table. WriteEnabled
 * stores the requested flag in _bufferedEnabledData and writes the flag at once. WritePassword
 * acts only while that buffer is true, so an enabled write must be queued before the password
 * write. Writing a disabled flag also zeroes the password bytes. Reads go through ReadMemoryBank
 * callbacks that each add one row to the matching table.
 */
using System;
using System.Collections.Generic;
using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using NetworkLayout;
using Utility;

namespace FeatureOwp
{
	public class OwpScriptV1 : OwpScript
	{
		/// <summary>
		///     Memory bank containing the (configuration) enabled state of OWP.
		/// </summary>
		private const ushort ENABLED_MB = 0x2B00;

		/// <summary>
		///     Memory bank containing the OWP password.
		/// </summary>
		private const ushort PWD_MB = 0x2C00;

		/// <summary>
		///     Memory bank address containing the OWP password.
		/// </summary>
		private const byte PWD_ADDRESS = 0x04;

		/// <summary>
		///     Memory bank address containing the configuration enabled state of OWP.
		/// </summary>
		private const byte ENABLED_ADDR = 0x04;

		/// <summary>
		/// Starts false and is set only by WriteEnabledData, so WritePasswordData does nothing
		/// until a WriteEnabled call with true has run.
		/// </summary>
		private bool _bufferedEnabledData;

		public OwpScriptV1(ICommunicationManager commManager)
			: base(commManager)
		{
			var data = new System.Data.DataTable(FeatureSet.Owp.Enabled);
			data.Columns.Add(FeatureSet.Owp.Enabled, typeof(bool));
			FeatureData.Add(FeatureSet.Owp.Enabled, data);
		}

		public override List<ushort> UsedMemoryBanks()
		{
			return new List<ushort>()
			{
				ENABLED_MB,
				PWD_MB
			};
		}

		public void ReadEnabled(NetworkNode node)
		{
			FeatureData[FeatureSet.Owp.Enabled].Clear();

			QueueAction(() => ReadEnabledData(node), FeatureSet.Owp.Enabled, ReadWriteStatus.ReadInProgress, node);
		}

		public void WriteEnabled(bool enabled, NetworkNode node, bool allowConfigurationWrite)
		{
			FeatureData[FeatureSet.Owp.Enabled].Clear();

			QueueAction(() => WriteEnabledData(enabled, node, allowConfigurationWrite), FeatureSet.Owp.Enabled, ReadWriteStatus.WriteInProgress, node);
		}

		protected override void ReadPasswordData(NetworkNode node)
		{
			UnlockMemoryBank(PWD_MB, node);
			ReadMemoryBank(PWD_MB, PWD_ADDRESS, 4, HandlePasswordData, node);
			LockMemoryBank(PWD_MB, node);
		}

		protected override void WritePasswordData(byte[] password, NetworkNode node, bool allowEnabledWrite)
		{
			if (_bufferedEnabledData)
			{
				WritePasswordValues(password, node, PWD_MB, PWD_ADDRESS);
				if (allowEnabledWrite)
				{
					WriteEnabledValue(true, node);
				}
			}
		}

		/// <summary>
		/// The four received bytes are reversed so that, on little-endian hosts, ToUInt32 treats
		/// Data[0] as most significant. For example, 12 34 56 78 becomes 0x12345678, and
		/// StorePasswordData stores 12 34 56 78 again.
		/// </summary>
		protected override void HandlePasswordData(CommunicationMessage message)
		{
			var pwdBytes = new byte[]
			{
				message.Data[3],
				message.Data[2],
				message.Data[1],
				message.Data[0]
			};

			// ReSharper disable once HeuristicUnreachableCode
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(pwdBytes);
			}

			StorePasswordData(BitConverter.ToUInt32(pwdBytes, 0));
		}

		private void ReadEnabledData(NetworkNode node)
		{
			ReadMemoryBank(ENABLED_MB, ENABLED_ADDR, 1, CompleteEnabledRead, node);
		}

		private void WriteEnabledData(bool enabled, NetworkNode node, bool allowConfigurationWrite)
		{
			_bufferedEnabledData = enabled;
			// Writes 1 only when enabled is true and allowConfigurationWrite is false. Every other
			// combination writes 0, and WriteEnabledValue then also zeroes the password.
			WriteEnabledValue(!allowConfigurationWrite && enabled, node);
		}

		private void CompleteEnabledRead(CommunicationMessage message)
		{
			// Only a byte of exactly 1 counts as enabled, and any other value is stored as false.
			CompleteEnabledRead(message.Data[0] == 1);
		}

		private void CompleteEnabledRead(bool enabled)
		{
			var curData = FeatureData[FeatureSet.Owp.Enabled];
			curData.Rows.Add(enabled);
		}

		private void WriteEnabledValue(bool enabled, NetworkNode node)
		{
			var enabledVal = new byte[]
			{
				(enabled ? (byte) 1 : (byte) 0)
			};

			UnlockMemoryBank(ENABLED_MB, node);
			WriteMemoryBank(ENABLED_MB, ENABLED_ADDR, enabledVal, node);
			LockMemoryBank(ENABLED_MB, node);

			if (!enabled)
			{
				UnlockMemoryBank(PWD_MB, node);
				WriteMemoryBank(PWD_MB, PWD_ADDRESS, new byte[4], node);
				LockMemoryBank(PWD_MB, node);
			}
		}
	}
}
