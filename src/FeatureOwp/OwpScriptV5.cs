using System.Collections.Generic;
using CommLayer;
using Utility;

namespace FeatureOwp
{
    /// <summary>
    /// Adds driver temperature protection at bit 65.
    /// </summary>
    public class OwpScriptV5 : OwpScriptV4
    {
        private readonly List<FeatureIndex> _additionalFeatureIndexes;

        public OwpScriptV5(ICommunicationManager commManager) : base(commManager)
        {
            // Bit 65 follows bit 64 used by V4.
            _additionalFeatureIndexes = new List<FeatureIndex>()
            {
                new FeatureIndex(new int[] { 65 },
                    new string[] { FeatureSet.DriverTemperatureProtection.FeatureId })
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
                // The chain runs through V2, so each derived access copies every list down the
                // hierarchy.
                List<FeatureIndex> allFeatures = new List<FeatureIndex>(base.FeatureIndexes);
                allFeatures.AddRange(_additionalFeatureIndexes);

                return allFeatures;
            }
        }

    }
}
