/*
 * Returns whichever of two contrast colors (black and white by default) differs more in perceived
 * lightness from the input color. Lightness is found by turning sRGB channels into linear light,
 * weighting them into relative luminance, and mapping that onto the CIE L* scale. The contrast
 * colors' lightness values are computed lazily and cleared by the property setters. Both contrast
 * colors are part of the cache key, so results for different contrast pairs get distinct keys.
 */
using System;
using System.Windows.Media;

namespace PLMPerformanceAnalytics.ValueConverters
{
    public class ColorToHighContrastColorConverter :
        CachedValueConverterBase<ColorToHighContrastColorConverter, Color, Color, (Color, Color, Color)>
    {
        private System.Windows.Media.Color contrastColor1 = Colors.Black;

        public Color ContrastColor1
        {
            get => this.contrastColor1;
            set
            {
                this.contrastColor1 = value;
                // Cleared so the next ConvertImpl recomputes lightness for the new color instead
                // of reusing the old value.
                this.contrastColor1Lightness = null;
            }
        }

        private Color contrastColor2 = Colors.White;

        public Color ContrastColor2
        {
            get => this.contrastColor2;
            set
            {
                this.contrastColor2 = value;
                this.contrastColor2Lightness = null;
            }
        }

        private double? contrastColor1Lightness;
        private double? contrastColor2Lightness;

        protected override (Color, Color, Color) GetCacheKey(Color value, Type targetType, object parameter)
        {
            return (value, this.ContrastColor1, this.ContrastColor2);
        }

        protected override Color ConvertImpl(Color value, Type targetType, object parameter)
        {
            var colorLightness = CalculatePerceivedLightness(value);

            var contrastColor1Lightness = this.contrastColor1Lightness ??= CalculatePerceivedLightness(this.ContrastColor1);
            var contrastColor2Lightness = this.contrastColor2Lightness ??= CalculatePerceivedLightness(this.ContrastColor2);
            
            var delta1 = Math.Abs(colorLightness - contrastColor1Lightness);
            var delta2 = Math.Abs(colorLightness - contrastColor2Lightness);
            
            // Ties go to ContrastColor2. With the defaults, mid gray 128 has an L* of about 53.6,
            // which is 53.6 from black and 46.4 from white, so black is returned.
            if (delta1 > delta2)
                return this.contrastColor1;
            
            return this.contrastColor2;
        }

        private static double CalculatePerceivedLightness(System.Windows.Media.Color color)
        {
            double rf = color.R / 255.0;
            double gf = color.G / 255.0;
            double bf = color.B / 255.0;
            // The three weights sum to 1, so white gives y = 1 and black gives y = 0.
            double yf = GammaChannelToLinear(rf) * 0.2126 + GammaChannelToLinear(gf) * 0.7152 + GammaChannelToLinear(bf) * 0.0722;

            return YtoLStar(yf);
        }

        /// <summary>
        /// convert channel [0; 1] to linear
        /// </summary>
        private static double GammaChannelToLinear(double gammaChannel)
        {
            // Near black the sRGB curve is linear; above 0.04045 the power-law segment applies.
            // For 128/255 ≈ 0.502 this gives about 0.216.
            if (gammaChannel <= 0.04045)
                return gammaChannel / 12.92;
            return Math.Pow((gammaChannel + 0.055) / 1.055, 2.4);
        }

        /// <summary>
        /// convert luminance to perceptually uniform L value (in "Lab") and rescale from [0; 100] to [0; 1]
        /// </summary>
        private static double YtoLStar(double y)
        {
            // Below 216/24389 (about 0.0089) the cube-root curve is replaced by its linear
            // extension. Above it, y = 0.216 gives 116 × 0.6 − 16 ≈ 53.6, and y = 1 gives 100.
            if (y <= 216.0 / 24389.0)
            {
                return y * (24389.0 / 27.0);
            }
            else
            {
                return Math.Pow(y, 1.0 / 3.0) * 116 - 16;
            }

        }
    }
}
