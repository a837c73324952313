/*
 * Sets up the version 2 script's data and bit map. The constructor registers an empty
 * EnabledFeatures table whose single column holds a whole list of feature ids. It then maps bits 0
 * to 7 to eight feature ids, one id per bit.
 */
using System.Collections.Generic;
using System.Data;
using CommLayer;
using Utility;

namespace FeatureOwp
{
    public partial class OwpScriptV2
    {
        public OwpScriptV2(ICommunicationManager commManager)
            : base(commManager)
        {
            // One row holds the whole List<string> of decoded feature ids.
            var data = new DataTable(FeatureSet.Owp.EnabledFeatures);
            data.Columns.Add(FeatureSet.Owp.EnabledFeatures, typeof(List<string>));
            // The item is keyed by the same name as its table and column, so GetData finds it by
            // the item name. While it has no rows, ExecuteReadWriteFunction does not call
            // HandleFeatureDataReceived for it.
            FeatureData.Add(FeatureSet.Owp.EnabledFeatures, data);

            // One bit each, from bit 0 up, in the order of the version 2 feature list.
            _featureIndexes = new List<FeatureIndex>()
            {
                new FeatureIndex(new int[] { 0 }, new string[] { FeatureSet.AloMin.FeatureId }),
                new FeatureIndex(new int[] { 1 }, new string[] { FeatureSet.Aoc.FeatureId }),
                new FeatureIndex(new int[] { 2 }, new string[] { FeatureSet.MtpIndoor.FeatureId }),
                new FeatureIndex(new int[] { 3 }, new string[] { FeatureSet.MtpOutdoor.FeatureId }),
                new FeatureIndex(new int[] { 4 }, new string[] { FeatureSet.Clo.FeatureId }),
                new FeatureIndex(new int[] { 5 }, new string[] { FeatureSet.CloLite.FeatureId }),
                new FeatureIndex(new int[] { 6 }, new string[] { FeatureSet.LumenSelection.FeatureId }),
                new FeatureIndex(new int[] { 7 }, new string[] { FeatureSet.MinDimLevelOneToTenVolt.FeatureId })
            };
        }
    }
}
