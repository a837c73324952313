using System.Collections.Generic;
using CommLayer;
using Utility;

namespace FeatureOwp
{
    /// <summary>
    /// Version 3 changes enabled feature data to eight bytes (bitmask), and
    /// fixes bad data length data provided by the function in V2.
    /// </summary>
    public class OwpScriptV3 : OwpScriptV2
    {
        /// <summary>
        /// Eight bytes give a 64-bit mask, bits 0 to 63.
        /// </summary>
        private const byte ENABLED_DATA_LENGTH = 8;
        private readonly List<FeatureIndex> _additionalFeatureIndexes;


        public OwpScriptV3(ICommunicationManager commManager) : base(commManager)
        {
            // Bit 63 is the last bit of the 8-byte mask.
            _additionalFeatureIndexes = new List<FeatureIndex>()
            {
                new FeatureIndex(new int[] { 63 },
                    new string[] { FeatureSet.CodedMains.FeatureId })
            };
        }


        /// <summary>
        /// Every length-dependent step in V2, including reading, building and the BitArray size,
        /// picks this value up through the virtual property.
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
                // A new list is built on each access, so callers cannot change the stored lists
                // and each loop pays for a copy.
                List<FeatureIndex> allFeatures = new List<FeatureIndex>(base.FeatureIndexes);
                allFeatures.AddRange(_additionalFeatureIndexes);

                return allFeatures;
            }
        }
    }
}
