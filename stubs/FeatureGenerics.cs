// Stand-in for the host's FeatureGenerics assembly: its strings, the validator delegate, the
// plug-in interfaces and the Views namespace. The host is not here; these do only what src/ calls.
using System.Collections.Generic;
using CommLayer;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;

namespace FeatureGenerics
{
    /// <summary>
    /// The host's own messages, in plain English.
    /// </summary>
    public static class FeatureGenericStrings
    {
        public static string Validator_ViewModelIsNull => "The view model is null.";
        public static string Validator_IncorrectModelProvided => "An incorrect view model was provided; expected {0}.";
        public static string Validator_ViewModelTypeIncorrect => "The view model is not of type {0}.";
        public static string DataHandler_Error_FeatureDataIsInvalid => "The data of feature {0} is invalid.";
        public static string DataHandler_Error_LoadedDataIsNotValid => "The loaded data of feature {0} is not valid.";
        public static string DataHandler_Error_WhileLoadingFeatureValues => "Error while loading the values of feature {0}.";
    }
}

namespace FeatureGenerics.Validator
{
    public delegate void ValidateModel(FeatureViewModel viewModel);
}

namespace FeatureGenerics.Views
{
    /// <summary>
    /// The host's views are not here; this only gives the namespace that src/ names.
    /// </summary>
    internal static class ViewsNamespace
    {
    }
}

namespace FeatureGenerics.Interfaces
{
    public interface IFeatures
    {
    }

    public interface IFeaturePlugin
    {
        string FeatureId { get; }

        FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null,
            object specialParametersObject = null);

        FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null,
            PrivilegesData privilegesData = null);

        void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null);

        FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null);
    }

    public interface IFileDataHandler
    {
        bool IsDataValidForSaving();

        FeatureData GetFeatureData(bool allowSaving);

        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
    }

    public interface IFeatureConversion
    {
        bool ConversionPossible(FeatureData data, int targetVersion);

        void ConvertData(FeatureData data, int targetVersion, List<string> warnings);
    }
}
