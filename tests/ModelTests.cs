/*
 * Checks the OWP view model's comparison against a copy read from a device, and that a clone's
 * feature selection stays apart from its source. Each test builds a Host over script v7 and
 * version 19, then changes a Clone of host.Model.
 */
using System.Collections.Generic;
using FeatureOwp;
using Xunit;

public class ModelTests
{
    [Fact]
    public void EqualsViewModelFromDeviceSeesAChangedSelectionOrPassword()
    {
        var host = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin", "Aoc");
        host.Model.SetEnabledFeatures(new List<string> { "AloMin" });
        host.Password("1", "2", "3", "4");
        var device = (OwpViewModelData)host.Model.Clone();
        // A fresh clone with the same selection and password compares equal when both flags are
        // true.
        Assert.True(host.Model.EqualsViewModelFromDevice(device, true, true));

        device.SetEnabledFeatures(new List<string> { "Aoc" });
        Assert.False(host.Model.EqualsViewModelFromDevice(device, true, true));

        device.SetEnabledFeatures(new List<string> { "AloMin" });
        device.Password3.Value = "5";
        Assert.False(host.Model.EqualsViewModelFromDevice(device, true, true));
        // With the last flag false, the differing third password part is ignored, so only the
        // selection is compared.
        Assert.True(host.Model.EqualsViewModelFromDevice(device, true, false));
    }

    [Fact]
    public void ClonesFeaturesChangeWithoutTouchingTheSource()
    {
        var host = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin");
        var clone = (OwpViewModelData)host.Model.Clone();

        clone.SetEnabledFeatures(new List<string> { "AloMin" });

        Assert.Equal(new[] { "Owp", "AloMin" }, host.Selected(clone));
        Assert.Empty(host.Selected(host.Model));
    }
}
