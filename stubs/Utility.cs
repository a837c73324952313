// Stand-in for the host's Utility assembly: the feature set, whose ids are their members' names.
namespace Utility
{
    public class FeatureInfo
    {
        public FeatureInfo(string featureId)
        {
            FeatureId = featureId;
        }

        public string FeatureId { get; }
    }

    /// <summary>
    /// The Owp feature with the names of its data items.
    /// </summary>
    public class OwpFeatureInfo : FeatureInfo
    {
        public OwpFeatureInfo() : base("Owp")
        {
        }

        public string ShortName => "OWP";

        public string Password => "Password";

        public string Enabled => "Enabled";

        public string EnabledFeatures => "EnabledFeatures";
    }

    public static class FeatureSet
    {
        public static readonly OwpFeatureInfo Owp = new OwpFeatureInfo();
        public static readonly FeatureInfo CodedMains = new FeatureInfo("CodedMains");
        public static readonly FeatureInfo StepDimming = new FeatureInfo("StepDimming");
        public static readonly FeatureInfo DriverTemperatureProtection = new FeatureInfo("DriverTemperatureProtection");
        public static readonly FeatureInfo AuxPowerSupply = new FeatureInfo("AuxPowerSupply");
        public static readonly FeatureInfo TunableWhite = new FeatureInfo("TunableWhite");
        public static readonly FeatureInfo AloMin = new FeatureInfo("AloMin");
        public static readonly FeatureInfo Aoc = new FeatureInfo("Aoc");
        public static readonly FeatureInfo MtpIndoor = new FeatureInfo("MtpIndoor");
        public static readonly FeatureInfo MtpOutdoor = new FeatureInfo("MtpOutdoor");
        public static readonly FeatureInfo Clo = new FeatureInfo("Clo");
        public static readonly FeatureInfo CloLite = new FeatureInfo("CloLite");
        public static readonly FeatureInfo LumenSelection = new FeatureInfo("LumenSelection");
        public static readonly FeatureInfo MinDimLevelOneToTenVolt = new FeatureInfo("MinDimLevelOneToTenVolt");
    }
}
