/*
 * Holds the Owp feature's editable state: a list of selectable OwpFeature entries, two flags, and
 * eight string parameters (four passwords and four verify entries) stored in the base Parameters
 * dictionary under keys from ParameterKeys. Construction builds the dictionary and empties every
 * value. Clone and Copy copy the feature list through OwpFeature.Clone, copy the flags, and let
 * the base class copy the rest. SetEnabledFeatures drives selection from a list of ids and keeps
 * the main Owp entry selected whenever any entry is. The typed properties are casts over the
 * dictionary and hold no values of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeatureGenerics.ViewModel;
using FeatureGenerics.Validator;

namespace FeatureOwp
{
    /// <summary>
    /// Attaches no change handlers itself; OwpViewModel adds those, and because Clone builds this
    /// type, a clone of either type is a plain OwpViewModelData without them.
    /// </summary>
    public class OwpViewModelData : FeatureViewModel
    {
        #region Constructors

        public OwpViewModelData(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null) : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            ValidateModelDelegate = FeatureViewModelValidator.Validate;
            Features = new List<OwpFeature>();
            InitializeParameterDictionary();
            // Runs after the dictionary exists because the typed properties it writes through look
            // up their entries there; it also sets _enabled false directly, without raising
            // FeatureEnabledChanged.
            ResetParameters();
        }

        /// <summary>
        /// Used only by Clone. Here base.Copy calls FeatureViewModel.Copy rather than the override
        /// below, so cloning raises no ViewModelChanged; the dictionary is built first, giving the
        /// clone fresh parameter objects before the base copy runs.
        /// </summary>
        private OwpViewModelData(OwpViewModelData model) : base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
        {
            ValidateModelDelegate = FeatureViewModelValidator.Validate;
            Features = new List<OwpFeature>(model.Features.Select(x => x.Clone()));
            IsEnabledInDriver = model.IsEnabledInDriver;
            EnabledIsRead = model.EnabledIsRead;
            InitializeParameterDictionary();
            base.Copy(model);
        }

        #endregion Constructors

        #region Properties

        public List<OwpFeature> Features { get; private set; }

        public bool EnabledIsRead { get; set; }

        public bool IsEnabledInDriver { get; set; }

        /// <summary>
        /// Casts the dictionary entry, which must be a Parameter&lt;string&gt;;
        /// InitializeParameterDictionary creates all eight keys that way.
        /// </summary>
        public Parameter<string> Password0 { get { return (Parameter<string>)Parameters[ParameterKeys.Password0Key]; } }

        public Parameter<string> Password1 { get { return (Parameter<string>)Parameters[ParameterKeys.Password1Key]; } }

        public Parameter<string> Password2 { get { return (Parameter<string>)Parameters[ParameterKeys.Password2Key]; } }

        public Parameter<string> Password3 { get { return (Parameter<string>)Parameters[ParameterKeys.Password3Key]; } }

        public Parameter<string> Verify0 { get { return (Parameter<string>)Parameters[ParameterKeys.Verify0Key]; } }

        public Parameter<string> Verify1 { get { return (Parameter<string>)Parameters[ParameterKeys.Verify1Key]; } }

        public Parameter<string> Verify2 { get { return (Parameter<string>)Parameters[ParameterKeys.Verify2Key]; } }

        public Parameter<string> Verify3 { get { return (Parameter<string>)Parameters[ParameterKeys.Verify3Key]; } }

        #endregion Properties

        #region Methods

        public override object Clone()
        {
            return new OwpViewModelData(this);
        }

        /// <summary>
        /// Selection uses List.Contains with exact string matching. For example, ids ["A"] with
        /// entries A, B and Owp leave A and Owp selected, while an empty list deselects every
        /// entry, Owp included.
        /// </summary>
        public void SetEnabledFeatures(List<string> enabledFeatureIds, bool featuresReadFromDevice = false)
        {
            foreach (var feature in Features)
            {
                feature.Selected = enabledFeatureIds.Contains(feature.FeatureId);
            }
            foreach (var feature in Features)
            {
                // The main Owp entry is forced on once any feature is selected, tested after every
                // feature has been updated, so the list's order does not matter.
                if (feature.FeatureId == Utility.FeatureSet.Owp.FeatureId && Features.Any(x => x.Selected)) { feature.Selected = true; }
            }
            // Notifications and validation come after both loops, so listeners see only the final
            // selection.
            InvokeViewModelChanged(false);
            InvokeFeatureEnabledChanged();
            Validate();
        }

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            if (!(other is OwpViewModelData)) { return false; }
            // The type test makes null or any other view-model type unequal before
            // EqualsWithParams is consulted.
            return EqualsWithParams(other, compareEnable, compareConfiguration);
        }

        public override void Copy(FeatureViewModel model)
        {
            // A null or differently typed model throws ArgumentException before any state is
            // changed.
            if (!(model is OwpViewModelData originalViewModel)) { throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelTypeIncorrect, nameof(OwpViewModelData))); }
            // The list and its entries are replaced with clones from OwpFeature.Clone rather than
            // shared with the source list.
            Features = new List<OwpFeature>(originalViewModel.Features.Select(x => x.Clone()));
            IsEnabledInDriver = originalViewModel.IsEnabledInDriver;
            EnabledIsRead = originalViewModel.EnabledIsRead;
            base.Copy(model);
            InvokeViewModelChanged(false);
        }

        public override bool ExtendedEquals(FeatureViewModel other)
        {
            if (!(other is OwpViewModelData model)) { return false; }
            // Compares the feature lists in order with OwpFeature's default equality, so the same
            // entries in a different order count as unequal.
            return Features.SequenceEqual(model.Features);
        }

        public sealed override void InitializeParameterDictionary()
        {
            // Every call builds new parameter objects, so handlers attached to the previous
            // objects stay on them and are not carried over.
            Parameters = new Dictionary<string, Parameter>
            {
                { ParameterKeys.Password0Key, new Parameter<string>(ParameterKeys.Password0Key, "") },
                { ParameterKeys.Password1Key, new Parameter<string>(ParameterKeys.Password1Key, "") },
                { ParameterKeys.Password2Key, new Parameter<string>(ParameterKeys.Password2Key, "") },
                { ParameterKeys.Password3Key, new Parameter<string>(ParameterKeys.Password3Key, "") },
                { ParameterKeys.Verify0Key, new Parameter<string>(ParameterKeys.Verify0Key, "") },
                { ParameterKeys.Verify1Key, new Parameter<string>(ParameterKeys.Verify1Key, "") },
                { ParameterKeys.Verify2Key, new Parameter<string>(ParameterKeys.Verify2Key, "") },
                { ParameterKeys.Verify3Key, new Parameter<string>(ParameterKeys.Verify3Key, "") },
            };
        }

        private void ResetParameters()
        {
            _enabled = false;
            Password0.Value = string.Empty;
            Password1.Value = string.Empty;
            Password2.Value = string.Empty;
            Password3.Value = string.Empty;
            Verify0.Value = string.Empty;
            Verify1.Value = string.Empty;
            Verify2.Value = string.Empty;
            Verify3.Value = string.Empty;
        }

        #endregion Methods
    }
}

/// <summary>
/// The key strings serve as dictionary keys, parameter names and the names passed to
/// InvokePropertyChanged, and they match the typed property names such as Password0.
/// </summary>
internal static class ParameterKeys
{
    public static string Password0Key { get { return "Password0"; } }
    public static string Password1Key { get { return "Password1"; } }
    public static string Password2Key { get { return "Password2"; } }
    public static string Password3Key { get { return "Password3"; } }
    public static string Verify0Key { get { return "Verify0"; } }
    public static string Verify1Key { get { return "Verify1"; } }
    public static string Verify2Key { get { return "Verify2"; } }
    public static string Verify3Key { get { return "Verify3"; } }
}
