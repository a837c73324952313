/*
 * Moves a feature's settings between its view model, saved FeatureData tables and a device script.
 * GetFeatureData turns the model into named DataTable items for saving. SetFeatureData converts
 * loaded data to the model's version and applies it to a validated clone of the model. The Read
 * and Write overrides call script functions through ExecuteReadWriteFunction, and each result
 * comes back through HandleFeatureDataReceived, which fills TempModel. The
 * _validateBeforeWriteAction flag ties the two together: WriteConfiguration can start a read and
 * stop, and the arriving result then finishes the write.
 */
using ConversionWrapper;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.ViewModel;
using FeatureOwp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Utility;

internal class OwpDataHandler : FeatureDataHandlerBase, IFileDataHandler
{
    /// <summary>
    /// Privilege flags passed into the script write calls. WriteEnabled and WritePassword read its
    /// properties when their deferred actions run.
    /// </summary>
    readonly PrivilegesData _privilegesData;

    /// <summary>
    /// Set only by WriteConfiguration when a V2 write must first read the device. While true, the
    /// next HandleFeatureDataReceived completes that write instead of updating TempModel.
    /// ReadEnabled clears it so that an ordinary read is not taken for a pending write.
    /// </summary>
    bool _validateBeforeWriteAction;

    public OwpDataHandler(OwpViewModel model, PrivilegesData privilegesData = null) : base(model, FeatureSet.Owp)
    {
        _privilegesData = privilegesData;
    }

    private OwpViewModelData ModelDetail => (OwpViewModelData)Model;
    /// <summary>
    /// TempModel is the copy that device read results are written into.
    /// </summary>
    private OwpViewModelData TempModelDetail => (OwpViewModelData)TempModel;

    public bool IsDataValidForSaving() => Model.IsValid;

    /// <summary>
    /// Always returns a FeatureData carrying the id, extension and version. An invalid model raises
    /// an error message and returns it with no items, and allowSaving false also leaves it empty.
    /// </summary>
    public FeatureData GetFeatureData(bool allowSaving)
    {
        var data = new FeatureData(FeatureId, Model.FeatureIdExtension, Model.FeatureVersion);
        if (!Model.IsValid)
        {
            InvokeErrorMessage(string.Format(FeatureGenerics.FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, FeatureId), null);
            return data;
        }

        if (allowSaving)
        {
            // Versions up to 2 store a one-row bool table under Enabled. The password item is
            // added only while the feature is enabled.
            if (Model.FeatureVersion <= 2)
            {
                var table = new DataTable(FeatureSet.Owp.Enabled);
                table.Columns.Add(FeatureSet.Owp.Enabled, typeof(bool));
                table.Rows.Add(ModelDetail.FeatureEnabled);
                var featureItemData = new FeatureItemData()
                {
                    ItemName = FeatureSet.Owp.Enabled,
                    FeatureData = table,
                };
                data.ItemData.Add(featureItemData.ItemName, featureItemData);

                if (ModelDetail.FeatureEnabled)
                {
                    AddPasswordData(data);
                }
            }
            else
            {
                // Later versions store one string row per selected feature id, so selecting two of
                // five features gives two rows. The password item is always added here, even when
                // nothing is selected.
                var table = new DataTable(FeatureSet.Owp.EnabledFeatures);
                table.Columns.Add(FeatureSet.Owp.EnabledFeatures, typeof(string));
                foreach (var feature in ModelDetail.Features)
                {
                    if (feature.Selected)
                    {
                        table.Rows.Add(feature.FeatureId);
                    }
                }
                var featureItemData = new FeatureItemData()
                {
                    ItemName = FeatureSet.Owp.EnabledFeatures,
                    FeatureData = table,
                };
                data.ItemData.Add(featureItemData.ItemName, featureItemData);
                AddPasswordData(data);
            }
        }

        return data;
    }

    /// <summary>
    /// The model is never changed here. Loaded data is converted in place to Model.FeatureVersion
    /// and then applied to a clone. Returns null after raising an error message if conversion is
    /// not possible, if it throws, or if an item is missing.
    /// </summary>
    public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        IFeatureConversion featureConversion = new OwpFeatureConversion();

        if (featureConversion.ConversionPossible(data, Model.FeatureVersion))
        {
            var conversionLogs = new List<string>();
            try
            {
                featureConversion.ConvertData(data, Model.FeatureVersion, conversionLogs);
            }
            catch (Exception)
            {
                InvokeErrorMessage(String.Format(FeatureGenerics.FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, data.FeatureId), null);
                return null;
            }
        }
        else
        {
            InvokeErrorMessage(String.Format(FeatureGenerics.FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, data.FeatureId, data.FeatureVersion), null);
            return null;
        }

        // check temp model 
        var tempModel = (OwpViewModelData)Model.Clone();
        // The version recorded in data selects the loader: up to 2 uses the Enabled flag format,
        // above 2 uses the feature-list format.
        if (data.FeatureVersion <= 2 && !SetEnabledTempModel(tempModel, data, allowLoadingEnabled, allowLoadingConfiguration))
        {
            return null;
        }
        if (data.FeatureVersion > 2 && !SetEnabledTempModel(tempModel, data, allowLoadingConfiguration))
        {
            return null;
        }

        // Validating the clone lets the caller check IsValid before it accepts the result.
        tempModel.Validate();

        return tempModel;
    }

    public override void ReadEnabled()
    {
        _validateBeforeWriteAction = false;
        // Only V1 scripts have a separate enabled flag, so this does nothing for other scripts.
        if (Script is OwpScriptV1 owpScriptV1)
        {
            ExecuteReadWriteFunction(() => { owpScriptV1.ReadEnabled(ReadNode); }, FeatureSet.Owp.Enabled);
        }
    }

    public override void ReadConfiguration()
    {
        // The two checks are independent: the enabled-feature list is read only for V2 scripts,
        // while the password is read for any OwpScript.
        if (Script is OwpScriptV2 owpScriptV2)
        {
            ExecuteReadWriteFunction(() => { owpScriptV2.ReadEnabledFeatures(ReadNode); }, FeatureSet.Owp.EnabledFeatures);
        }

        if (Script is OwpScript owpScript)
        {
            ExecuteReadWriteFunction(() => { owpScript.ReadPassword(ReadNode); }, FeatureSet.Owp.Password);
        }
    }

    public override void WriteEnabled()
    {
        if (Script is OwpScriptV1 owpScriptV1)
        {
            ExecuteReadWriteFunction(() => { owpScriptV1.WriteEnabled(Model.FeatureEnabled, WriteNode, _privilegesData.AllowConfigurationWrite); }, FeatureSet.Owp.Enabled);
        }
    }

    /// <summary>
    /// For V1 scripts the password is written only while the feature is enabled. For V2 scripts the
    /// enabled-feature list is written, possibly after a confirming read.
    /// </summary>
    public override void WriteConfiguration()
    {
        var concreteModel = (OwpViewModel)Model;
        if (Script is OwpScriptV1)
        {
            // in V1: write password if feature is enabled
            if (concreteModel.FeatureEnabled)
            {
                WritePassword(concreteModel);
            }
        }

        if (Script is OwpScriptV2 owpScriptV2)
        {
            // state not read and password incomplete -> read enabled features first to confirm
            if (!concreteModel.EnabledIsRead && !IsPasswordComplete(concreteModel))
            {
                if (concreteModel.Features.Any(f => f.Selected))
                {
                    _validateBeforeWriteAction = true;

                    ExecuteReadWriteFunction(() => { owpScriptV2.ReadEnabledFeatures(ReadNode); }, FeatureSet.Owp.EnabledFeatures);
                    return;
                }
            }

            WriteEnabledFeatures(concreteModel);
        }
    }

    public override void HandleFeatureDataReceived(string featureName)
    {
        // Reads the table the script filled for featureName. Only row 0 is used, and its cell is
        // cast to the type that name carries.
        DataTable featureDataFromDevice = Script.GetData(featureName);
        if (_validateBeforeWriteAction)
        {
            // The flag is cleared before anything else, so only one result completes a pending
            // write. A result under any other name is dropped while the flag is set.
            _validateBeforeWriteAction = false;
            if (featureName == FeatureSet.Owp.EnabledFeatures)
            {
                var flags = (List<string>)featureDataFromDevice.Rows[0][FeatureSet.Owp.EnabledFeatures];
                // Any non-empty list from the device counts as enabled in the driver. The live
                // model is then revalidated before the deferred write.
                RecordEnabledInDriver(flags.Any());
                ModelDetail.Validate();
                WriteEnabledFeatures(ModelDetail);
            }
            return;
        }

        if (featureName == FeatureSet.Owp.Enabled)
        {
            var isEnabled = (bool)featureDataFromDevice.Rows[0][FeatureSet.Owp.Enabled];
            TempModelDetail.FeatureEnabled = isEnabled;
            RecordEnabledInDriver(isEnabled);
        }
        else if (featureName == FeatureSet.Owp.EnabledFeatures)
        {
            var features = (List<string>)featureDataFromDevice.Rows[0][FeatureSet.Owp.EnabledFeatures];
            TempModelDetail.SetEnabledFeatures(features, true);
            RecordEnabledInDriver(features.Any());
        }
        else if (featureName == FeatureSet.Owp.Password)
        {
            // Each of the first four bytes becomes a decimal string, so 7 becomes "7". The array
            // must hold at least four bytes.
            var password = (byte[])featureDataFromDevice.Rows[0][FeatureSet.Owp.Password];
            TempModelDetail.Password0.Value = password[0].ToString(CultureInfo.InvariantCulture);
            TempModelDetail.Password1.Value = password[1].ToString(CultureInfo.InvariantCulture);
            TempModelDetail.Password2.Value = password[2].ToString(CultureInfo.InvariantCulture);
            TempModelDetail.Password3.Value = password[3].ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// True only when all four parts are non-null and non-empty.
    /// </summary>
    static bool IsPasswordComplete(OwpViewModelData model)
    {
        return !string.IsNullOrEmpty(model.Password0.Value) && !string.IsNullOrEmpty(model.Password1.Value) && !string.IsNullOrEmpty(model.Password2.Value) && !string.IsNullOrEmpty(model.Password3.Value);
    }

    /// <summary>
    /// Compares against string.Empty, so a null part counts as set. True when at least one part
    /// differs from the empty string.
    /// </summary>
    static bool IsAnyPasswordPartSet(OwpViewModelData model)
    {
        return model.Password0.Value != string.Empty || model.Password1.Value != string.Empty || model.Password2.Value != string.Empty || model.Password3.Value != string.Empty;
    }

    /// <summary>
    /// Does nothing while the live model is invalid or the script is null. Whatever concreteModel
    /// is passed, the password check uses it but every other step uses ModelDetail.
    /// </summary>
    void WriteEnabledFeatures(OwpViewModelData concreteModel)
    {
        if (!ModelDetail.IsValid)
        {
            return;
        }

        var owpScriptV2 = (OwpScriptV2)Script;
        if (owpScriptV2 == null)
        {
            return;
        }

        // The password is written only when a feature is selected and either the password is
        // complete or the device is not enabled, and then only if some part is non-empty. When the
        // outer condition fails, EnabledIsRead is reset, so the next WriteConfiguration can read
        // the device again.
        if (ModelDetail.Features.Any(f => f.Selected) && (IsPasswordComplete(ModelDetail) || !ModelDetail.IsEnabledInDriver))
        {
            if (IsAnyPasswordPartSet(concreteModel))
            {
                WritePassword(ModelDetail);
            }
        }
        else
        {
            ModelDetail.EnabledIsRead = false;
        }

        // in V2: write enabled features
        ExecuteReadWriteFunction(() => { owpScriptV2.WriteEnabledFeatures(ModelDetail.Features, WriteNode); }, FeatureSet.Owp.EnabledFeatures);
    }

    void WritePassword(OwpViewModelData viewModel)
    {
        // Empty parts become 0, so "12", "", "3", "" gives {12, 0, 3, 0}. byte.Parse throws for
        // text that is not a whole number from 0 to 255.
        var password = new byte[4];
        password[0] = string.IsNullOrEmpty(viewModel.Password0.Value) ? (byte)0 : byte.Parse(viewModel.Password0.Value);
        password[1] = string.IsNullOrEmpty(viewModel.Password1.Value) ? (byte)0 : byte.Parse(viewModel.Password1.Value);
        password[2] = string.IsNullOrEmpty(viewModel.Password2.Value) ? (byte)0 : byte.Parse(viewModel.Password2.Value);
        password[3] = string.IsNullOrEmpty(viewModel.Password3.Value) ? (byte)0 : byte.Parse(viewModel.Password3.Value);

        // The lambda captures the finished array, so the bytes are fixed before the script action
        // runs.
        ExecuteReadWriteFunction(() => {
            ((OwpScript)Script).WritePassword(password, WriteNode, _privilegesData.AllowEnabledWrite);
        }, FeatureSet.Owp.Password);
    }

    /// <summary>
    /// Stores the password as one string row. If all four parts are empty, the row is an empty
    /// string. Otherwise every part must parse as a byte, and the four bytes are passed through
    /// ConversionDllWrapper.Convert.
    /// </summary>
    void AddPasswordData(FeatureData data)
    {
        var table = new DataTable(FeatureSet.Owp.Password);
        table.Columns.Add(FeatureSet.Owp.Password, typeof(string));
        if (ModelDetail.Password0.Value.Equals(string.Empty) && ModelDetail.Password1.Value.Equals(string.Empty) && ModelDetail.Password2.Value.Equals(string.Empty) && ModelDetail.Password3.Value.Equals(string.Empty))
        {
            table.Rows.Add(string.Empty);
        }
        else
        {
            var password = new byte[4];
            password[0] = byte.Parse(ModelDetail.Password0.Value);
            password[1] = byte.Parse(ModelDetail.Password1.Value);
            password[2] = byte.Parse(ModelDetail.Password2.Value);
            password[3] = byte.Parse(ModelDetail.Password3.Value);
            table.Rows.Add(ConversionDllWrapper.Convert(password));
        }

        var itemData = new FeatureItemData()
        {
            ItemName = FeatureSet.Owp.Password,
            FeatureData = table,
        };
        data.ItemData.Add(itemData.ItemName, itemData);
    }

    /// <summary>
    /// Takes effect only if the last script call reported success through ReadWriteResult. A failed
    /// read leaves the temp model's driver state and EnabledIsRead unchanged.
    /// </summary>
    void RecordEnabledInDriver(bool isEnabled)
    {
        if (ReadWriteResult)
        {
            TempModelDetail.IsEnabledInDriver = isEnabled;
            TempModelDetail.EnabledIsRead = true;
        }
    }

    /// <summary>
    /// Loader for version 2 and earlier. The Enabled item is required even when allowLoadingEnabled
    /// is false.
    /// </summary>
    bool SetEnabledTempModel(OwpViewModelData tempModel, FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        if (!data.ItemData.ContainsKey(FeatureSet.Owp.Enabled))
        {
            InvokeErrorMessage(String.Format(FeatureGenerics.FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId), null);
            return false;
        }

        // Loading the flag clears both the password and verify fields, so stale values do not
        // survive when the flag turns off.
        if (allowLoadingEnabled)
        {
            var enabledData = data.ItemData[FeatureSet.Owp.Enabled];
            tempModel.FeatureEnabled = (bool)enabledData.FeatureData.Rows[0][FeatureSet.Owp.Enabled];
            tempModel.Password0.Value = string.Empty;
            tempModel.Password1.Value = string.Empty;
            tempModel.Password2.Value = string.Empty;
            tempModel.Password3.Value = string.Empty;
            tempModel.Verify0.Value = string.Empty;
            tempModel.Verify1.Value = string.Empty;
            tempModel.Verify2.Value = string.Empty;
            tempModel.Verify3.Value = string.Empty;
        }

        // The password is loaded only when configuration loading is allowed and the flag, loaded
        // or already on the clone, is true. Verify fields are set to the same values, so the
        // loaded password matches its confirmation.
        if (allowLoadingConfiguration && tempModel.FeatureEnabled)
        {
            if (!data.ItemData.ContainsKey(FeatureSet.Owp.Password))
            {
                InvokeErrorMessage(String.Format(FeatureGenerics.FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId), null);
                return false;
            }
            var passwordData = data.ItemData[FeatureSet.Owp.Password];
            // DeConvert turns the stored string back into bytes, and only its first four are used.
            var password = ConversionDllWrapper.DeConvert((string)passwordData.FeatureData.Rows[0][FeatureSet.Owp.Password]);
            tempModel.Password0.Value = password[0].ToString(CultureInfo.InvariantCulture);
            tempModel.Password1.Value = password[1].ToString(CultureInfo.InvariantCulture);
            tempModel.Password2.Value = password[2].ToString(CultureInfo.InvariantCulture);
            tempModel.Password3.Value = password[3].ToString(CultureInfo.InvariantCulture);
            tempModel.Verify0.Value = password[0].ToString(CultureInfo.InvariantCulture);
            tempModel.Verify1.Value = password[1].ToString(CultureInfo.InvariantCulture);
            tempModel.Verify2.Value = password[2].ToString(CultureInfo.InvariantCulture);
            tempModel.Verify3.Value = password[3].ToString(CultureInfo.InvariantCulture);
        }

        return true;
    }

    /// <summary>
    /// Loader for versions above 2. It leaves the clone unchanged and succeeds when configuration
    /// loading is off or the model lists no features.
    /// </summary>
    bool SetEnabledTempModel(OwpViewModelData tempModel, FeatureData data, bool allowLoadingConfiguration)
    {
        if (allowLoadingConfiguration && tempModel.Features.Any())
        {
            // The Password item must be present, or loading fails with an error message.
            if (data.ItemData.ContainsKey(FeatureSet.Owp.Password))
            {
                var enabledFeatures = data.ItemData[FeatureSet.Owp.EnabledFeatures];
                // Gathers the EnabledFeatures column of every row into a list, one id per row, in
                // table order.
                var featureList = enabledFeatures.FeatureData.Rows.Cast<DataRow>().Select(i => i.Field<string>(FeatureSet.Owp.EnabledFeatures)).ToList();
                tempModel.SetEnabledFeatures(featureList, false);

                var passwordData = data.ItemData[FeatureSet.Owp.Password];
                var passwordInternal = (string)passwordData.FeatureData.Rows[0][FeatureSet.Owp.Password];

                // An empty stored string means no password and clears every password and verify
                // field. Any other value is decoded into four matching password and verify parts.
                if (passwordInternal == string.Empty)
                {
                    tempModel.Password0.Value = string.Empty;
                    tempModel.Password1.Value = string.Empty;
                    tempModel.Password2.Value = string.Empty;
                    tempModel.Password3.Value = string.Empty;
                    tempModel.Verify0.Value = string.Empty;
                    tempModel.Verify1.Value = string.Empty;
                    tempModel.Verify2.Value = string.Empty;
                    tempModel.Verify3.Value = string.Empty;
                }
                else
                {
                    var password = ConversionDllWrapper.DeConvert(passwordInternal);
                    tempModel.Password0.Value = password[0].ToString(CultureInfo.InvariantCulture);
                    tempModel.Password1.Value = password[1].ToString(CultureInfo.InvariantCulture);
                    tempModel.Password2.Value = password[2].ToString(CultureInfo.InvariantCulture);
                    tempModel.Password3.Value = password[3].ToString(CultureInfo.InvariantCulture);
                    tempModel.Verify0.Value = password[0].ToString(CultureInfo.InvariantCulture);
                    tempModel.Verify1.Value = password[1].ToString(CultureInfo.InvariantCulture);
                    tempModel.Verify2.Value = password[2].ToString(CultureInfo.InvariantCulture);
                    tempModel.Verify3.Value = password[3].ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                InvokeErrorMessage(string.Format(FeatureGenerics.FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId), null);
                return false;
            }
        }
        return true;
    }
}
