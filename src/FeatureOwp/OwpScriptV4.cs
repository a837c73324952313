using System.Collections.Generic;
using CommLayer;
using Utility;

namespace FeatureOwp
{
    /// <summary>
    /// Adds step dimming at bit 64 and widens the mask to nine bytes.
    /// </summary>
    public class OwpScriptV4 : OwpScriptV3
    {
        /// <summary>
        /// Nine bytes give a 72-bit mask, bits 0 to 71.
        /// </summary>
        private const byte ENABLED_DATA_LENGTH = 9;
        private readonly List<FeatureIndex> _additionalFeatureIndexes;

        public OwpScriptV4(ICommunicationManager commManager) : base(commManager)
        {
            // Bit 64 is the first bit after the 8-byte range of V3.
            _additionalFeatureIndexes = new List<FeatureIndex>()
            {
                new FeatureIndex(new int[] { 64 },
                    new string[] { FeatureSet.StepDimming.FeatureId })
            };
        }

        /// <summary>
        /// Reads, writes and decoding all use 9 bytes from this version on.
        /// </summary>
        internal override byte FeatureDataLength
        { get { return ENABLED_DATA_LENGTH; } }

        /// <summary>
        /// Feature index lists, mapped by what features they correspond to in the feature list.
        /// There are multiple feature lists because legacy (existing) devices code enabled
        /// features differently than newer ones (i.e. DALI).
        /// </summary>
        internal override List<FeatureIndex> FeatureIndexes
        {
            get
            {
                // Base entries come first, so FirstOrDefault prefers an older mapping when a
                // feature ID appears twice.
                List<FeatureIndex> allFeatures = new List<FeatureIndex>(base.FeatureIndexes);
                allFeatures.AddRange(_additionalFeatureIndexes);

                return allFeatures;
            }
        }

    }
}
