/*
 * Verifies that FeatureOwp hands out the script class that matches the version in a script id. It
 * also checks that it builds view models carrying the OWP identity and the version asked for.
 */
using CommLayer;
using Utility;
using Xunit;

public class PluginTests
{
    [Fact]
    public void GivesScriptsByIdAndViewModelOfTheVersionAsked()
    {
        var plugin = new FeatureOwp.FeatureOwp();
        var driver = new DriverStandIn();
        var expected = new[] { typeof(FeatureOwp.OwpScriptV1), typeof(FeatureOwp.OwpScriptV2), typeof(FeatureOwp.OwpScriptV3),
            typeof(FeatureOwp.OwpScriptV4), typeof(FeatureOwp.OwpScriptV5), typeof(FeatureOwp.OwpScriptV6), typeof(FeatureOwp.OwpScriptV7) };
        for (var v = 1; v <= 7; v++)
        {
            // Version v maps to expected[v - 1], so "OwpFeature_v3.txt" must yield OwpScriptV3.
            Assert.IsType(expected[v - 1], plugin.GetScript($"OwpFeature_v{v}.txt", driver));
        }
        Assert.Null(plugin.GetScript("OwpFeature_v8.txt", driver));

        // The two name arguments make no difference: the id and readable name still come from
        // FeatureSet.Owp.
        var model = plugin.GetViewModel(19, "Other", "Other");
        Assert.Equal((FeatureSet.Owp.FeatureId, FeatureSet.Owp.ShortName, 19), (model.FeatureId, model.ReadableName, model.FeatureVersion));
    }

    [Fact]
    public void InitializeViewModelGivesTheDriversFeaturesNoneSelected()
    {
        var host = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin", "TunableWhite");

        // Features keep the order the driver lists them in, including Owp itself.
        Assert.Equal(new[] { "Owp", "AloMin", "TunableWhite" }, host.Model.Features.ConvertAll(f => f.FeatureId));
        Assert.Empty(host.Selected(host.Model));
    }
}
