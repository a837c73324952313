// Stand-in for the host's FeatureGenerics.DataHandler: privileges, the saved data of a feature, and
// a data handler base that runs a read or write and hands the data received on.
using System;
using System.Collections.Generic;
using System.Data;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureGenerics.DataHandler
{
    public class PrivilegesData
    {
        public bool AllowConfigurationWrite { get; set; }

        public bool AllowEnabledWrite { get; set; }
    }

    public class FeatureItemData
    {
        public string ItemName { get; set; }

        public DataTable FeatureData { get; set; }
    }

    public class FeatureData
    {
        public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
        {
            FeatureId = featureId;
            FeatureVersion = featureVersion;
        }

        public string FeatureId { get; }

        public int FeatureVersion { get; set; }

        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    public abstract class FeatureDataHandlerBase
    {
        protected FeatureDataHandlerBase(FeatureViewModel model, FeatureInfo feature)
        {
            Model = model;
            FeatureId = feature.FeatureId;
            TempModel = (FeatureViewModel)model?.Clone();
        }

        /// <summary>
        /// Raised with a message and an inner message, which may be null, for the host to show.
        /// </summary>
        public event Action<string, string> ErrorMessage;

        public string FeatureId { get; }

        public FeatureViewModel Model { get; }

        /// <summary>
        /// A clone of Model that reads from the driver fill; the host sets a new one before a read.
        /// </summary>
        public FeatureViewModel TempModel { get; set; }

        public FeatureScript Script { get; set; }

        public NetworkNode ReadNode { get; set; }

        public NetworkNode WriteNode { get; set; }

        public bool ReadWriteResult { get; private set; }

        public abstract void ReadEnabled();

        public abstract void ReadConfiguration();

        public abstract void WriteEnabled();

        public abstract void WriteConfiguration();

        public abstract void HandleFeatureDataReceived(string featureName);

        protected void ExecuteReadWriteFunction(Action action, string name)
        {
            action();
            Script.Outcomes.TryGetValue(name, out var error);
            ReadWriteResult = error == null;
            if (!ReadWriteResult)
            {
                InvokeErrorMessage(name, error);
            }
            if (Script.GetData(name).Rows.Count > 0)
            {
                HandleFeatureDataReceived(name);
            }
        }

        protected void InvokeErrorMessage(string message, string innerMessage)
        {
            ErrorMessage?.Invoke(message, innerMessage);
        }
    }
}
