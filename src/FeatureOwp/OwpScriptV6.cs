using System.Collections.Generic;
using CommLayer;
using Utility;

namespace FeatureOwp
{
    /// <summary>
    /// Adds the auxiliary power supply at bit 66.
    /// </summary>
    public class OwpScriptV6 : OwpScriptV5
    {
        private readonly List<FeatureIndex> _additionalFeatureIndexes;

        public OwpScriptV6(ICommunicationManager commManager) : base(commManager)
        {
            // Bit 66 follows bit 65 used by V5.
            _additionalFeatureIndexes = new List<FeatureIndex>()
            {
                new FeatureIndex(new int[] { 66 },
                    new string[] { FeatureSet.AuxPowerSupply.FeatureId })
            };
        }

        /// <summary>
        /// Feature index lists, mapped by what features they correspond to in the feature list.
        /// There are multiple feature lists because legacy (existing) devices code enabled
        /// features differently than newer ones (i.e. DALI).
        /// </summary>
        internal override List<FeatureIndex> FeatureIndexes
        {
            get
            {
                // Base mappings are listed first and this version's entry last.
                List<FeatureIndex> allFeatures = new List<FeatureIndex>(base.FeatureIndexes);
                allFeatures.AddRange(_additionalFeatureIndexes);

                return allFeatures;
            }
        }

    }
}
