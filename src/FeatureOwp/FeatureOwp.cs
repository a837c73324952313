/*
 * Provides the OWP feature to the plugin host. It creates the OWP view model, a data handler bound
 * to that model, and fills the model with one feature option per device feature. It also maps
 * script file names to script classes.
 */
using System.Data.Common;
using System.Linq;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using FeatureGenerics.Views;
using CommLayer;
using NetworkLayout;
using Utility;

namespace FeatureOwp
{
    public class FeatureOwp : IFeaturePlugin
    {
        public string FeatureId
        {
            get { return FeatureSet.Owp.FeatureId; }
        }

        /// <summary>
        /// The optional featureId, readableName and special parameters are ignored, so the id and
        /// short name always come from FeatureSet.Owp.
        /// </summary>
        public FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null,
          object specialParametersObject = null)
        {
            return new OwpViewModel(FeatureSet.Owp.FeatureId, FeatureSet.Owp.ShortName, featureVersion);
        }

        public FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null,
          PrivilegesData privilegesData = null)
        {
            // The "as" cast passes null instead of throwing when viewModel is not an OwpViewModel.
            return new OwpDataHandler(viewModel as OwpViewModel, privilegesData);
        }

        /// <summary>
        /// The direct cast throws InvalidCastException unless viewModel is an OwpViewModelData.
        /// AddRange appends, so existing entries are kept.
        /// </summary>
        public void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null)
        {
            // One unselected option for each feature that the driver has.
            ((OwpViewModelData)viewModel).Features.AddRange(properties.FeatureIds.Select(id => new OwpFeature(id)));
        }

        public FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null)
        {
            // Matching is exact and case-sensitive. For example, "OwpFeature_v3.txt" yields
            // OwpScriptV3, while "owpfeature_v3.txt" falls through.
            switch (scriptId)
            {
                case "OwpFeature_v1.txt": return new OwpScriptV1(commManager);
                case "OwpFeature_v2.txt": return new OwpScriptV2(commManager);
                case "OwpFeature_v3.txt": return new OwpScriptV3(commManager);
                case "OwpFeature_v4.txt": return new OwpScriptV4(commManager);
                case "OwpFeature_v5.txt": return new OwpScriptV5(commManager);
                case "OwpFeature_v6.txt": return new OwpScriptV6(commManager);
                case "OwpFeature_v7.txt": return new OwpScriptV7(commManager);
            }
            // Any unmatched script id returns null, so callers must check for it.
            return null;
        }
    }
}
