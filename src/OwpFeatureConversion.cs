using System.Collections.Generic;
using System.Data;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using Utility;

/// <summary>
/// Converts stored settings upward only; version 8 has its own enabled flag, while versions 2 to 7
/// and 9 and 10 pass through without changes.
/// </summary>
class OwpFeatureConversion : IFeatureConversion
{
  public bool ConversionPossible(FeatureData data, int targetVersion)
  {
    // Version 1 cannot be converted to 8, because 1 jumps straight to 11 and has no path through
    // 8.
    if (data.FeatureVersion == 1 && targetVersion == 8) return false;

    // Downgrades are refused, for example 12 to 11.
    if (data.FeatureVersion <= 19 && targetVersion < data.FeatureVersion) return false;

    if (data.FeatureVersion < 1 || data.FeatureVersion > 19) return false;

    return targetVersion >= 1 && targetVersion <= 19;
  }

  /// <summary>
  /// The steps run as a cascade in ascending order, and each step moves FeatureVersion forward so
  /// the next check can match. For example, 1 to 19 goes through 11, 12, 13, 14, 15 and then 19.
  /// Moving a block above an earlier one would stop the chain partway.
  /// </summary>
  public void ConvertData(FeatureData data, int targetVersion, List<string> warnings)
  {
    if (data.FeatureVersion < targetVersion)
    {
      // When targetVersion is 8 or lower, no step applies and the data keeps its old version.
      if (data.FeatureVersion == 1 && targetVersion > 8)
      {
        ConvertFromV1(data);
      }

      if (data.FeatureVersion == 8 && targetVersion > 8)
      {
        ConvertFromV8(data);
      }

      if (data.FeatureVersion == 11 && targetVersion > 11)
      {
        ConvertToV12(data);
      }

      if (data.FeatureVersion == 12 && targetVersion > 12)
      {
        ConvertToV13(data);
      }

      if (data.FeatureVersion == 13 && targetVersion > 13)
      {
        ConvertToV14(data);
      }

      if (data.FeatureVersion == 14 && targetVersion > 14)
      {
        ConvertToV15(data);
      }

      // Versions 16 to 18 have no step of their own, so 15 goes directly to 19.
      if (data.FeatureVersion == 15 && targetVersion > 15)
        ConvertToV19(data);
    }
  }

  #region Conversion functions

  private static void ConvertFromV1(FeatureData data)
  {
    // Version 11 is set before the enabled flag is replaced by the list of features.
    data.FeatureVersion = 11;

    // Create list of features
    List<string> owpFeatures = new List<string>
    {
      FeatureSet.AloMin.FeatureId,
      FeatureSet.Aoc.FeatureId,
      FeatureSet.MtpIndoor.FeatureId,
      FeatureSet.MtpOutdoor.FeatureId,
      FeatureSet.Clo.FeatureId,
      FeatureSet.CloLite.FeatureId,
      FeatureSet.LumenSelection.FeatureId
    };

    // Enabled
    bool owpEnabled = (bool)data.ItemData[FeatureSet.Owp.Enabled].FeatureData.Rows[0][FeatureSet.Owp.Enabled];

    // ReplaceEnabledWithFeatures must run before the flag is removed, because its value has
    // already been read into owpEnabled.
    ReplaceEnabledWithFeatures(data, owpFeatures, owpEnabled);

    // Remove enable from data as it is not in this version anymore
    data.ItemData.Remove(FeatureSet.Owp.Enabled);
  }

  /// <summary>
  /// This matches ConvertFromV1 except that the list also includes MinDimLevelOneToTenVolt.
  /// </summary>
  private static void ConvertFromV8(FeatureData data)
  {
    data.FeatureVersion = 11;

    // Create list of features
    List<string> owpFeatures = new List<string>
          {
              FeatureSet.AloMin.FeatureId,
              FeatureSet.Aoc.FeatureId,
              FeatureSet.MtpIndoor.FeatureId,
              FeatureSet.MtpOutdoor.FeatureId,
              FeatureSet.Clo.FeatureId,
              FeatureSet.CloLite.FeatureId,
              FeatureSet.LumenSelection.FeatureId,
              FeatureSet.MinDimLevelOneToTenVolt.FeatureId
          };

    // Enabled
    bool owpEnabled = (bool)data.ItemData[FeatureSet.Owp.Enabled].FeatureData.Rows[0][FeatureSet.Owp.Enabled];

    ReplaceEnabledWithFeatures(data, owpFeatures, owpEnabled);

    // Remove enable from data as it is not in this version anymore
    data.ItemData.Remove(FeatureSet.Owp.Enabled);
  }

  private static void ConvertToV12(FeatureData data)
  {
    data.FeatureVersion = 12;
  }

  private static void ConvertToV13(FeatureData data)
  {
    data.FeatureVersion = 13;
  }

  private static void ConvertToV14(FeatureData data)
  {
    data.FeatureVersion = 14;
  }

  private static void ConvertToV15(FeatureData data)
  {
    data.FeatureVersion = 15;
  }

  private static void ConvertToV19(FeatureData data)
  {
    data.FeatureVersion = 19;
  }

  /// <summary>
  /// Replace the enabled flag with the list of enabled features.
  /// </summary>
  /// <param name="data">Data to convert.</param>
  /// <param name="owpFeatures">List of features.</param>
  /// <param name="owpEnabled">Is the feature enabled.</param>
  private static void ReplaceEnabledWithFeatures(FeatureData data, List<string> owpFeatures, bool owpEnabled)
  {
    // Convert EnabledFeatures to a table item
    DataTable enabledFeatures = new DataTable(FeatureSet.Owp.EnabledFeatures);
    enabledFeatures.Columns.Add(FeatureSet.Owp.EnabledFeatures, typeof(string));
    // When protection was on, every listed feature counts as enabled. When it was off, the list
    // stays empty and the password is stored as empty.
    if (owpEnabled)
    {
      // Insert data
      foreach (var item in owpFeatures)
        enabledFeatures.Rows.Add(item);
    }
    else
    {
      // Empty password
      DataTable password = new DataTable(FeatureSet.Owp.Password);
      password.Columns.Add(FeatureSet.Owp.Password, typeof(string));
      password.Rows.Add(string.Empty);
      FeatureItemData itemPassword = new FeatureItemData
      {
        ItemName = FeatureSet.Owp.Password,
        FeatureData = password
      };

      // Dictionary Add throws if a Password item already exists.
      data.ItemData.Add(itemPassword.ItemName, itemPassword);
    }

    // Add feature data
    FeatureItemData itemEnabledFeatures = new FeatureItemData
    {
      ItemName = FeatureSet.Owp.EnabledFeatures,
      FeatureData = enabledFeatures
    };
    data.ItemData.Add(itemEnabledFeatures.ItemName, itemEnabledFeatures);
  }
  #endregion
}
