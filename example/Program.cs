// The example host: does the host program's part, and no more, so that the plug-in's jobs run
// from a command line on the driver stand-in in stubs/. Commands are read one a line; README.md lists them.
using System;
using System.Data;
using System.Linq;
using CommLayer;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.ViewModel;
using FeatureOwp;
using NetworkLayout;

if (args.Length < 2 || !int.TryParse(args[1], out var version))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <script id> <feature version> [feature id ...]");
    return 2;
}

var driver = new DriverStandIn(args.Skip(2).ToArray());
IFeaturePlugin plugin = new FeatureOwp.FeatureOwp();
var model = plugin.GetViewModel(version);
// The model is built for the version first and then initialized from the driver's properties. Only
// after that do the handler and script get made, since the handler is given this model.
plugin.InitializeViewModel(driver, model);
var handler = plugin.GetDataHandler(model, null, new PrivilegesData { AllowConfigurationWrite = true, AllowEnabledWrite = true });
handler.Script = plugin.GetScript(args[0], driver);
// An unknown script id gives no script, and the run ends with code 2 before any command is read.
if (handler.Script == null)
{
    Console.Error.WriteLine($"no script for {args[0]}");
    return 2;
}
// One node serves both reads and writes.
var node = new NetworkNode();
handler.ReadNode = node;
handler.WriteNode = node;
handler.ErrorMessage += (message, inner) => Console.WriteLine($"error: {message}{(inner == null ? "" : ": " + inner)}");
// Both casts sit outside the command loop's catch, so a plug-in that gave other types would end
// the program here.
var owp = (OwpViewModelData)model;
var file = (IFileDataHandler)handler;

string line;
while ((line = Console.ReadLine()) != null)
{
    // Dropping empty entries makes a blank line an empty array, so FirstOrDefault gives null and
    // the null case skips it.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            // An enable command without exactly on or off, like a password or verify without four
            // values, falls through to the unknown-command message.
            case "enable" when words.Length == 2 && (words[1] == "on" || words[1] == "off"):
                model.FeatureEnabled = words[1] == "on";
                break;
            case "select":
                owp.SetEnabledFeatures(words.Skip(1).ToList());
                break;
            case "password" when words.Length == 5:
                (owp.Password0.Value, owp.Password1.Value, owp.Password2.Value, owp.Password3.Value) = (words[1], words[2], words[3], words[4]);
                break;
            case "verify" when words.Length == 5:
                (owp.Verify0.Value, owp.Verify1.Value, owp.Verify2.Value, owp.Verify3.Value) = (words[1], words[2], words[3], words[4]);
                break;
            case "show":
                Show(model);
                break;
            case "write":
                // Enabled is written before the configuration. Driver failures come back through
                // the ErrorMessage handler and are not thrown here.
                handler.WriteEnabled();
                handler.WriteConfiguration();
                break;
            case "read":
                // The read fills a fresh clone, so the edited model stays as it is and can be
                // compared with what the driver holds. Passing true twice checks both the enabled
                // flag and every parameter.
                handler.TempModel = (FeatureViewModel)model.Clone();
                handler.ReadEnabled();
                handler.ReadConfiguration();
                Show(handler.TempModel);
                Console.WriteLine($"equals the driver: {model.EqualsViewModelFromDevice(handler.TempModel, true, true)}");
                break;
            case "save" when words.Length == 2:
                if (!file.IsDataValidForSaving())
                {
                    Console.WriteLine("not valid for saving");
                    break;
                }
                Save(file.GetFeatureData(true), words[1]);
                break;
            case "load" when words.Length == 2:
                // Null means the load was refused. Only on success are the loaded values copied in
                // and the model validated again, so each parameter's status matches the new
                // values.
                var loaded = file.SetFeatureData(Load(words[1]), true, true);
                if (loaded != null)
                {
                    model.Copy(loaded);
                    model.Validate();
                    Show(model);
                }
                break;
            case "dump":
                foreach (var bank in handler.Script.UsedMemoryBanks())
                {
                    var bytes = driver.Bank(bank);
                    for (var at = 0; at < bytes.Length; at += 32)
                    {
                        Console.WriteLine($"0x{bank:X4} +{at:X2}: {Convert.ToHexString(bytes, at, 32)}");
                    }
                }
                break;
            default:
                Console.WriteLine($"unknown command: {line}");
                break;
        }
    }
    catch (Exception e)
    {
        // A failing command prints its message, and the loop goes on with the next line.
        Console.WriteLine($"error: {e.Message}");
    }
}
return 0;

static void Show(FeatureViewModel model)
{
    Console.WriteLine($"enabled: {model.FeatureEnabled}");
    Console.WriteLine("features: " + string.Join(" ", ((OwpViewModelData)model).Features.Select(f => $"{f.FeatureId}={(f.Selected ? "on" : "off")}")));
    foreach (var parameter in model.Parameters)
    {
        // Every parameter is read as a string parameter.
        Console.WriteLine($"{parameter.Key} = \"{((Parameter<string>)parameter.Value).Value}\" {parameter.Value.Status} {parameter.Value.StatusMessage}");
    }
    Console.WriteLine($"valid: {model.IsValid}");
}

// The file is a DataSet in XML: named by the feature id, with the version as a property and each
// item as a table.
static void Save(FeatureData data, string path)
{
    var set = new DataSet(data.FeatureId);
    set.ExtendedProperties["FeatureVersion"] = data.FeatureVersion;
    foreach (var item in data.ItemData.Values)
    {
        set.Tables.Add(item.FeatureData);
    }
    // The schema is written too, so the column types come back on load.
    set.WriteXml(path, XmlWriteMode.WriteSchema);
}

static FeatureData Load(string path)
{
    var set = new DataSet();
    set.ReadXml(path, XmlReadMode.ReadSchema);
    // The version comes back from the schema as text, hence the parse.
    var data = new FeatureData(set.DataSetName, null, int.Parse((string)set.ExtendedProperties["FeatureVersion"]));
    foreach (DataTable table in set.Tables)
    {
        // Each table becomes an item keyed by its own table name.
        data.ItemData.Add(table.TableName, new FeatureItemData { ItemName = table.TableName, FeatureData = table });
    }
    return data;
}
