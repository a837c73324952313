/*
 * Runs full write and read cycles through Host and checks the raw bytes the OWP scripts leave in
 * two memory banks, both starting at offset 4. In the enabled bank, v1 uses a single enabled byte
 * and later versions a nine-byte feature mask. The password bank holds four bytes. Read results
 * land in host.Temp while host.Model keeps what was set.
 */
using System.Collections.Generic;
using FeatureGenerics.DataHandler;
using FeatureOwp;
using NetworkLayout;
using Utility;
using Xunit;

public class ReadWriteTests
{
    /// <summary>
    /// Addresses of the two memory banks the scripts read and write.
    /// </summary>
    const ushort EnabledBank = 0x2B00, PasswordBank = 0x2C00;

    [Fact]
    public void V6FeaturesAtBits64To66AreWrittenAndReadBack()
    {
        var host = new Host("OwpFeature_v6.txt", 19, "Owp", "AloMin", "StepDimming", "DriverTemperatureProtection", "AuxPowerSupply");
        host.Model.SetEnabledFeatures(new List<string> { "StepDimming", "DriverTemperatureProtection", "AuxPowerSupply" });
        host.Password("1", "2", "3", "4");

        host.Write();
        host.Read();

        Assert.Empty(host.Errors);
        // Bits 64 to 66 sit in mask byte 8, bits 0 to 2, so the three features give 0x07 there and
        // zero everywhere else.
        Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0x07 }, host.Bytes(EnabledBank, 4, 9));
        Assert.Equal(new[] { "Owp", "StepDimming", "DriverTemperatureProtection", "AuxPowerSupply" }, host.Selected(host.Temp));
    }

    [Theory]
    [InlineData("OwpFeature_v1.txt", 1)]
    [InlineData("OwpFeature_v2.txt", 19)]
    public void PasswordWrittenIsReadBackIntoTempModel(string scriptId, int version)
    {
        var host = new Host(scriptId, version, "Owp", "AloMin");
        // v1 stores one enabled flag instead of a feature mask, so FeatureEnabled is set as well
        // as the selection.
        host.Model.FeatureEnabled = true;
        host.Model.SetEnabledFeatures(new List<string> { "AloMin" });
        host.Password("12", "0", "7", "15");

        host.Write();
        host.Read();

        Assert.Empty(host.Errors);
        Assert.Equal(new[] { "12", "0", "7", "15" }, host.TempPassword());
    }

    [Theory]
    [InlineData(true, true, 1)]
    [InlineData(true, false, 0)]
    [InlineData(false, false, 1)]
    public void V1WritesEnabledAndPasswordAsThePrivilegesAllow(bool allowConfigurationWrite, bool allowEnabledWrite, byte enabled)
    {
        var privileges = new PrivilegesData { AllowConfigurationWrite = allowConfigurationWrite, AllowEnabledWrite = allowEnabledWrite };
        var host = new Host("OwpFeature_v1.txt", 1, privileges);
        host.Model.FeatureEnabled = true;
        host.Password("12", "0", "7", "15");

        host.Write();

        // Both privileges give 1, configuration write without enabled write gives 0, and neither
        // privilege still leaves 1; the password bytes are written in all three cases.
        Assert.Equal(new[] { enabled }, host.Bytes(EnabledBank, 4, 1));
        Assert.Equal(new byte[] { 12, 0, 7, 15 }, host.Bytes(PasswordBank, 4, 4));
    }

    [Fact]
    public void V1SwitchedOffZeroesThePassword()
    {
        var host = new Host("OwpFeature_v1.txt", 1);
        host.Model.FeatureEnabled = true;
        host.Password("12", "0", "7", "15");
        host.Write();

        host.Model.FeatureEnabled = false;
        host.Write();

        Assert.Equal(new byte[] { 0 }, host.Bytes(EnabledBank, 4, 1));
        // Turning the feature off clears both the flag and the four password bytes.
        Assert.Equal(new byte[4], host.Bytes(PasswordBank, 4, 4));
    }

    [Theory]
    [InlineData("OwpFeature_v2.txt", new[] { "AloMin", "MinDimLevelOneToTenVolt" }, 0, 0x81)]
    [InlineData("OwpFeature_v3.txt", new[] { "CodedMains" }, 7, 0x80)]
    [InlineData("OwpFeature_v7.txt", new[] { "TunableWhite" }, 8, 0x08)]
    public void SelectedFeaturesBitsLandInTheMask(string scriptId, string[] features, int maskByte, byte value)
    {
        var host = new Host(scriptId, 19, "Owp", "AloMin", "MinDimLevelOneToTenVolt", "CodedMains", "TunableWhite");
        host.Model.SetEnabledFeatures(new List<string>(features));
        host.Password("1", "2", "3", "4");

        host.Write();

        var mask = host.Bytes(EnabledBank, 4, 9);
        // Each case names one mask byte and its value: v2's two features share byte 0 as 0x81,
        // v3's CodedMains is bit 63 (byte 7, 0x80) and v7's TunableWhite is bit 67 (byte 8, 0x08).
        Assert.Equal(value, mask[maskByte]);
        mask[maskByte] = 0;
        // Zeroing the expected byte then proves that no other bit was set.
        Assert.All(mask, b => Assert.Equal(0, b));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, host.Bytes(PasswordBank, 4, 4));
    }

    [Fact]
    public void NoneSelectedWritesAZeroMaskAndZeroesThePassword()
    {
        var host = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin");
        host.Model.SetEnabledFeatures(new List<string> { "AloMin" });
        host.Password("1", "2", "3", "4");
        host.Write();

        host.Model.SetEnabledFeatures(new List<string>());
        host.Write();

        // An empty selection behaves like switching the feature off: a zero mask and a zeroed
        // password.
        Assert.Equal(new byte[9], host.Bytes(EnabledBank, 4, 9));
        Assert.Equal(new byte[4], host.Bytes(PasswordBank, 4, 4));
    }

    [Fact]
    public void UnreadStateWithIncompletePasswordReadsTheFeaturesFirst()
    {
        var host = new Host("OwpFeature_v7.txt", 19, "Owp", "AloMin");
        host.Driver.Bank(EnabledBank)[4] = 0x01;
        host.Model.SetEnabledFeatures(new List<string> { "AloMin" });
        host.Model.Password0.Value = "1";

        // Calling WriteConfiguration directly skips host.Write. With the state not yet read and
        // only Password0 set, the handler first reads the device into Temp, and the password bank
        // stays zero.
        host.Handler.WriteConfiguration();

        Assert.True(host.Temp.EnabledIsRead);
        Assert.True(host.Temp.IsEnabledInDriver);
        Assert.Equal(new byte[4], host.Bytes(PasswordBank, 4, 4));
    }

    [Theory]
    [InlineData(new byte[] { 0, 0, 0, 0 })]
    [InlineData(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF })]
    [InlineData(new byte[] { 1, 2, 3 })]
    public void ScriptRefusesABadPasswordAndKeepsTheBank(byte[] password)
    {
        var driver = new CommLayer.DriverStandIn();
        var script = new OwpScriptV2(driver);
        var node = new NetworkNode();
        // A valid password is stored first, so a later refusal shows up as an unchanged bank.
        script.WritePassword(new byte[] { 1, 2, 3, 4 }, node, true);

        // All-zero, all-0xFF and three-byte passwords are each refused, leaving an outcome under
        // the password key.
        script.WritePassword(password, node, true);

        Assert.NotNull(script.Outcomes[FeatureSet.Owp.Password]);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, driver.ReadMemoryBank(PasswordBank, 4, 4, node));
    }

    [Fact]
    public void V1ReadsTheEnabledFlagIntoTempModel()
    {
        var host = new Host("OwpFeature_v1.txt", 1);
        host.Driver.Bank(EnabledBank)[4] = 1;

        host.Read();

        Assert.True(host.Temp.FeatureEnabled);
        Assert.True(host.Temp.EnabledIsRead);
        // Reading only fills Temp; Model keeps its default of disabled.
        Assert.False(host.Model.FeatureEnabled);
    }

    [Fact]
    public void V3ReadsTheDecodedFeaturesIntoTempModelWithOwpSelected()
    {
        var host = new Host("OwpFeature_v3.txt", 19, "Owp", "AloMin", "Aoc", "CodedMains");
        // Mask byte 0 bit 1 decodes to Aoc, and byte 7 bit 7 (bit 63) decodes to CodedMains; Owp
        // is reported alongside them.
        host.Driver.Bank(EnabledBank)[4] = 0x02;
        host.Driver.Bank(EnabledBank)[11] = 0x80;

        host.Read();

        Assert.Equal(new[] { "Owp", "Aoc", "CodedMains" }, host.Selected(host.Temp));
        Assert.Empty(host.Selected(host.Model));
    }
}
