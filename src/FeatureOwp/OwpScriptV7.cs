using System.Collections.Generic;
using CommLayer;
using Utility;

namespace FeatureOwp
{
    /// <summary>
    /// Adds tunable white at bit 67, in the nine-byte mask of V4.
    /// </summary>
    public class OwpScriptV7 : OwpScriptV6
    {
        private readonly List<FeatureIndex> _additionalFeatureIndexes;


        public OwpScriptV7(ICommunicationManager commManager) : base(commManager)
        {
            // Bit 67 follows bit 66 used by V6.
            _additionalFeatureIndexes = new List<FeatureIndex>()
            {
                new FeatureIndex(new int[] { 67 },
                    new string[] { FeatureSet.TunableWhite.FeatureId })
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
