namespace BloomPostprocess
{
    /// <summary>
    /// The values one bloom look is made of.
    /// </summary>
    public class BloomSettings
    {
        public readonly string Name;

        /// <summary>
        /// Brightness (0 to 1) below which a pixel adds nothing to the bloom.
        /// </summary>
        public readonly float BloomThreshold;

        /// <summary>
        /// Spread of the Gaussian blur, in texels of the half-size targets.
        /// </summary>
        public readonly float BlurAmount;

        public readonly float BloomIntensity;
        public readonly float BaseIntensity;

        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// Index 1 is the usual look, index 2 the softer one of the Ice and Rain zones; N cycles through all.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            //                Name       Thresh  Blur  Bloom  Base  BloomSat  BaseSat
            new BloomSettings("Subtle",  0.5f,   2,    1,     1,    1,        1),
            new BloomSettings("Default", 0.25f,  4,    1.25f, 1,    1,        1),
            new BloomSettings("Soft",    0.1f,   6,    1,     0.9f, 0.6f,     1),
            new BloomSettings("Glow",    0,      3,    1.5f,  1,    1.2f,     0.8f),
        };
    }
}
