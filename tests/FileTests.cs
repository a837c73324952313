/*
 * Tests saving and loading through the handler's file interface, on a Host built for a script and
 * version. They check which items GetFeatureData gives for old and new versions and that a save
 * loads back equal. They also check that a version 1 file converts into version 19, and that wrong
 * versions or missing items give null with errors.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ConversionWrapper;
using FeatureGenerics.DataHandler;
using Utility;
using Xunit;

public class FileTests
{
    /// <summary>
    /// A version 1 file that is enabled is expected to load into version 19 as Owp plus these seven
    /// ids.
    /// </summary>
    static readonly string[] Seven = { "AloMin", "Aoc", "MtpIndoor", "MtpOutdoor", "Clo", "CloLite", "LumenSelection" };

    /// <summary>
    /// Gives the value of the column named like the item from each row of that item's table, in row
    /// order.
    /// </summary>
    static object[] Column(FeatureData data, string item) =>
        data.ItemData[item].FeatureData.Rows.Cast<DataRow>().Select(r => r[item]).ToArray();

    [Fact]
    public void Version2AndBelowSaveEnabledAndThePasswordOnlyWhileEnabled()
    {
        // A disabled model at version 2 saves only the Enabled item.
        var host = new Host("OwpFeature_v1.txt", 2);
        Assert.Equal(new[] { FeatureSet.Owp.Enabled }, host.File.GetFeatureData(true).ItemData.Keys);

        host.Model.FeatureEnabled = true;
        host.Password("12", "0", "7", "15");
        var data = host.File.GetFeatureData(true);

        Assert.Equal(new object[] { true }, Column(data, FeatureSet.Owp.Enabled));
        // The password is saved as one text value that decodes back to the four parts as bytes, so
        // "12" "0" "7" "15" become 12, 0, 7, 15.
        Assert.Equal(new byte[] { 12, 0, 7, 15 }, ConversionDllWrapper.DeConvert((string)Column(data, FeatureSet.Owp.Password)[0]));
    }

    [Fact]
    public void NewerVersionsSaveSelectedFeaturesOneARowAndThePassword()
    {
        var host = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin", "Aoc", "TunableWhite");
        var empty = host.File.GetFeatureData(true);
        // With nothing selected, the features item has no rows and the password is saved as an
        // empty string.
        Assert.Empty(Column(empty, FeatureSet.Owp.EnabledFeatures));
        Assert.Equal(new object[] { "" }, Column(empty, FeatureSet.Owp.Password));

        host.Model.SetEnabledFeatures(new List<string> { "AloMin", "TunableWhite" });
        host.Password("1", "2", "3", "4");
        var data = host.File.GetFeatureData(true);

        // Owp comes first in the saved rows, one id a row, though only AloMin and TunableWhite
        // were selected.
        Assert.Equal(new object[] { "Owp", "AloMin", "TunableWhite" }, Column(data, FeatureSet.Owp.EnabledFeatures));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, ConversionDllWrapper.DeConvert((string)Column(data, FeatureSet.Owp.Password)[0]));
    }

    [Fact]
    public void InvalidModelRaisesAnErrorAndSavesNoItem()
    {
        var host = new Host("OwpFeature_v1.txt", 1);
        // Enabled with no password set, the model is not valid. Saving then gives no item and
        // raises exactly one error.
        host.Model.FeatureEnabled = true;

        Assert.False(host.File.IsDataValidForSaving());
        Assert.Empty(host.File.GetFeatureData(true).ItemData);
        Assert.Single(host.Errors);
    }

    [Fact]
    public void SavedModelLoadsBackEqual()
    {
        var saved = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin", "TunableWhite");
        saved.Model.SetEnabledFeatures(new List<string> { "TunableWhite" });
        saved.Password("1", "2", "3", "4");
        // A second host on the same driver ids loads the first one's saved data.
        var host = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin", "TunableWhite");

        var loaded = host.File.SetFeatureData(saved.File.GetFeatureData(true), true, true);

        Assert.True(saved.Model.EqualsViewModelFromDevice(loaded, true, true));
        Assert.True(loaded.IsValid);
    }

    [Fact]
    public void Version1LoadsIntoVersion19ThroughTheConversion()
    {
        var features = new[] { "Owp", "StepDimming" }.Concat(Seven).ToArray();
        var enabled = new Host("OwpFeature_v1.txt", 1);
        enabled.Model.FeatureEnabled = true;
        enabled.Password("12", "0", "7", "15");
        var disabled = new Host("OwpFeature_v1.txt", 1);
        // StepDimming is offered by this driver, yet the enabled version 1 file does not select
        // it.
        var host = new Host("OwpFeature_v7.txt", 19, features);

        var on = (FeatureOwp.OwpViewModelData)host.File.SetFeatureData(enabled.File.GetFeatureData(true), true, true);
        var off = (FeatureOwp.OwpViewModelData)host.File.SetFeatureData(disabled.File.GetFeatureData(true), true, true);

        Assert.Equal(new[] { "Owp" }.Concat(Seven), host.Selected(on));
        Assert.Equal(new[] { "12", "0", "7", "15" }, new[] { on.Password0.Value, on.Password1.Value, on.Password2.Value, on.Password3.Value });
        // A disabled version 1 file loads with nothing selected and an empty password.
        Assert.Empty(host.Selected(off));
        Assert.Equal("", off.Password0.Value);
        Assert.Empty(host.Errors);
    }

    /// <summary>
    /// Loading a version 1 file into version 8 is refused, and so is loading a version 19 file into
    /// version 1. Each gives null and one error.
    /// </summary>
    [Theory]
    [InlineData(1, 8)]
    [InlineData(19, 1)]
    public void Version1To8AndDowngradesAreRefused(int fileVersion, int modelVersion)
    {
        var host = new Host("OwpFeature_v1.txt", modelVersion);

        Assert.Null(host.File.SetFeatureData(new FeatureData("Owp", null, fileVersion), true, true));
        Assert.Single(host.Errors);
    }

    [Fact]
    public void MissingEnabledOrPasswordItemIsAnError()
    {
        var v1 = new Host("OwpFeature_v1.txt", 1);
        // Data with no Enabled item is refused.
        Assert.Null(v1.File.SetFeatureData(new FeatureData("Owp", null, 1), true, true));

        var enabled = new Host("OwpFeature_v1.txt", 1);
        enabled.Model.FeatureEnabled = true;
        enabled.Password("12", "0", "7", "15");
        var data = enabled.File.GetFeatureData(true);
        data.ItemData.Remove(FeatureSet.Owp.Password);
        Assert.Null(v1.File.SetFeatureData(data, true, true));

        var v19 = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin");
        Assert.Null(v19.File.SetFeatureData(new FeatureData("Owp", null, 19), true, true));
        // Three loads fail here, the empty version 1 data, the version 1 data without its password
        // and the empty version 19 data, and each raises one error.
        Assert.Equal(3, v1.Errors.Count + v19.Errors.Count);
    }
}
