/*
 * Holds a feature identifier with a changeable selected flag, and compares features by both
 * values.
 */
namespace FeatureOwp
{
    public class OwpFeature
    {
        public OwpFeature(string featureId, bool selected = false)
        {
            FeatureId = featureId;
            Selected = selected;
        }

        public OwpFeature(OwpFeature feature)
        {
            FeatureId = feature.FeatureId;
            Selected = feature.Selected;
        }

        public string FeatureId { get; private set; }

        public bool Selected { get; set; }

        /// <summary>
        /// Copies through the copy constructor, so changing Selected on the copy leaves this
        /// instance unchanged.
        /// </summary>
        public OwpFeature Clone()
        {
            return new OwpFeature(this);
        }

        public override bool Equals(object obj)
        {
            var f = obj as OwpFeature;
            // Equal only when identifier and flag both match; null or a non-OwpFeature argument
            // gives false.
            return f != null && (FeatureId.Equals(f.FeatureId) && Selected.Equals(f.Selected));
        }

        public override int GetHashCode()
        {
            // Equal options share their identifier, so it alone gives the hash code.
            return FeatureId.GetHashCode();
        }
    }
}
