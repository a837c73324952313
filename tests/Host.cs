/*
 * Builds the plug-in on a DriverStandIn in the same order as the example host: view model,
 * initialization from the driver, data handler, script, nodes, then the error hook. The tests then
 * drive the model, the handler and the file interface through its fields and helpers.
 */
using System.Collections.Generic;
using System.Linq;
using CommLayer;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureOwp;
using NetworkLayout;

/// <summary>
/// Joins the plug-in's parts on the driver stand-in in the order the host does.
/// </summary>
class Host
{
    public readonly DriverStandIn Driver;
    public readonly OwpViewModel Model;
    public readonly FeatureDataHandlerBase Handler;
    public readonly List<string> Errors = new List<string>();

    /// <summary>
    /// Without given privileges, both enabled and configuration writes are allowed.
    /// </summary>
    public Host(string scriptId, int version, params string[] featureIds)
        : this(scriptId, version, new PrivilegesData { AllowConfigurationWrite = true, AllowEnabledWrite = true }, featureIds)
    {
    }

    public Host(string scriptId, int version, PrivilegesData privileges, params string[] featureIds)
    {
        var plugin = new FeatureOwp.FeatureOwp();
        Driver = new DriverStandIn(featureIds);
        Model = (OwpViewModel)plugin.GetViewModel(version);
        plugin.InitializeViewModel(Driver, Model);
        Handler = plugin.GetDataHandler(Model, null, privileges);
        Handler.Script = plugin.GetScript(scriptId, Driver);
        // One node serves as both the read and the write node.
        Handler.ReadNode = Handler.WriteNode = new NetworkNode();
        // Only the message is kept; the inner message is dropped.
        Handler.ErrorMessage += (message, inner) => Errors.Add(message);
    }

    /// <summary>
    /// After a read, the handler's clone holds what came from the driver.
    /// </summary>
    public OwpViewModelData Temp => (OwpViewModelData)Handler.TempModel;

    public IFileDataHandler File => (IFileDataHandler)Handler;

    /// <summary>
    /// The verify fields get the same four parts, so the password and its verification agree.
    /// </summary>
    public void Password(params string[] parts)
    {
        (Model.Password0.Value, Model.Password1.Value, Model.Password2.Value, Model.Password3.Value) = (parts[0], parts[1], parts[2], parts[3]);
        (Model.Verify0.Value, Model.Verify1.Value, Model.Verify2.Value, Model.Verify3.Value) = (parts[0], parts[1], parts[2], parts[3]);
    }

    public string[] TempPassword() => new[] { Temp.Password0.Value, Temp.Password1.Value, Temp.Password2.Value, Temp.Password3.Value };

    public void Write()
    {
        // Enabled is written before the configuration, in the same order as the example host.
        Handler.WriteEnabled();
        Handler.WriteConfiguration();
    }

    public void Read()
    {
        Handler.ReadEnabled();
        Handler.ReadConfiguration();
    }

    public byte[] Bytes(ushort bank, int address, int length) => Driver.ReadMemoryBank(bank, address, length, null);

    /// <summary>
    /// Gives the ids of the selected features in the model's order.
    /// </summary>
    public string[] Selected(OwpViewModelData model) => model.Features.Where(f => f.Selected).Select(f => f.FeatureId).ToArray();
}
