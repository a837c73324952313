// Stand-in for the host's FeatureGenerics.Scripts: a script base that passes bank operations on to
// the communication manager and records each item's outcome.
using System;
using System.Collections.Generic;
using System.Data;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;

namespace FeatureGenerics.Scripts
{
    public abstract class FeatureScript
    {
        private readonly ICommunicationManager _commManager;

        protected FeatureScript(ICommunicationManager commManager)
        {
            _commManager = commManager;
        }

        public Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

        /// <summary>
        /// How the last action of each item ended: null when it succeeded, else the exception's message.
        /// </summary>
        public Dictionary<string, string> Outcomes { get; } = new Dictionary<string, string>();

        public DataTable GetData(string name)
        {
            return FeatureData[name];
        }

        public abstract List<ushort> UsedMemoryBanks();

        /// <summary>
        /// Runs the action at once; the bus has no queue here.
        /// </summary>
        protected void QueueAction(Action action, string name, ReadWriteStatus status, NetworkNode node)
        {
            try
            {
                action();
                Outcomes[name] = null;
            }
            catch (Exception e)
            {
                Outcomes[name] = e.Message;
            }
        }

        protected void UnlockMemoryBank(ushort bank, NetworkNode node)
        {
            _commManager.UnlockMemoryBank(bank, node);
        }

        protected void LockMemoryBank(ushort bank, NetworkNode node)
        {
            _commManager.LockMemoryBank(bank, node);
        }

        protected void ReadMemoryBank(ushort bank, int address, int length, Action<CommunicationMessage> callback, NetworkNode node)
        {
            callback(new CommunicationMessage { Data = _commManager.ReadMemoryBank(bank, address, length, node) });
        }

        protected void WriteMemoryBank(ushort bank, int address, byte[] data, NetworkNode node)
        {
            _commManager.WriteMemoryBank(bank, address, data, node);
        }
    }
}
