/*
 * Keeps a one-column byte-array table for the OWP password and offers public read and write calls
 * that clear that table and queue the device-specific work through QueueAction. Subclasses access
 * the memory banks, decode responses in HandlePasswordData and hand the result to
 * StorePasswordData. Writes go through WritePasswordValues, which checks the four bytes and then
 * unlocks, writes and relocks the bank in that order.
 */
using System;
using System.Data;
using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using FeatureGenerics.Scripts;
using NetworkLayout;
using Utility;

// ReSharper disable once CheckNamespace
namespace FeatureOwp
{
	public abstract class OwpScript : FeatureScript
	{
		protected OwpScript(ICommunicationManager commManager)
			: base(commManager)
		{
			var data = new DataTable(FeatureSet.Owp.Password);
			data.Columns.Add(FeatureSet.Owp.Password, typeof(byte[]));
			FeatureData.Add(FeatureSet.Owp.Password, data);
		}

		public void ReadPassword(NetworkNode node)
		{
			// Clearing before queueing keeps the table empty until the queued read stores its row,
			// so an earlier value is not left in it.
			FeatureData[FeatureSet.Owp.Password].Clear();

			QueueAction(() => ReadPasswordData(node), FeatureSet.Owp.Password, ReadWriteStatus.ReadInProgress, node);
		}

		public void WritePassword(byte[] password, NetworkNode node, bool allowEnabledWrite)
		{
			// A write also empties the table, and nothing here puts the written value back into
			// it.
			FeatureData[FeatureSet.Owp.Password].Clear();

			QueueAction(() => WritePasswordData(password, node, allowEnabledWrite), FeatureSet.Owp.Password, ReadWriteStatus.WriteInProgress, node);
		}

		protected abstract void ReadPasswordData(NetworkNode node);
		protected abstract void WritePasswordData(byte[] password, NetworkNode node, bool allowEnabledWrite);
		protected abstract void HandlePasswordData(CommunicationMessage message);

		/// <summary>
		/// Adds one row per completed read, the four bytes most significant first; callers clear
		/// the table first so it holds at most one value.
		/// </summary>
		protected void StorePasswordData(uint password)
		{
			var curData = FeatureData[FeatureSet.Owp.Password];
			curData.Rows.Add(new object[] { new[] { (byte)(password >> 24), (byte)(password >> 16), (byte)(password >> 8), (byte)password } });
		}

		protected void WritePasswordValues(byte[] password, NetworkNode node, ushort pwdMemorybank, byte pwdAddress)
		{
			if (password.Length != 4)
			{
				throw new ArgumentException(Strings.LocalizedText7);
			}

			// All-0xFF and all-zero passwords are refused before any bank is unlocked. All-zero is
			// the value OwpScriptV1 writes when it disables the feature.
			if (password[0] == 0xFF && password[1] == 0xFF && password[2] == 0xFF && password[3] == 0xFF)
			{
				throw new ArgumentException(Strings.LocalizedText4);
			}

			if (password[0] == 0 && password[1] == 0 && password[2] == 0 && password[3] == 0)
			{
				throw new ArgumentException(Strings.LocalizedText3);
			}

			UnlockMemoryBank(pwdMemorybank, node);
			WriteMemoryBank(pwdMemorybank, pwdAddress, password, node);
			LockMemoryBank(pwdMemorybank, node);
		}
	}
}
