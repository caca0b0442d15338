using System.Drawing;

namespace JalveLia.Colors
{
    /// <summary>
    /// Colour building blocks shared by the colour schemes.
    /// </summary>
    public class TLannenoColors
    {
        public static Color EncodeColor(byte red, byte green, byte blue)
        {
            return Color.FromArgb(red, green, blue);
        }

        public static void DecodeColor(Color color, ref byte red, ref byte green, ref byte blue)
        {
            red = color.R;
            green = color.G;
            blue = color.B;
        }

        public static Color White()
        {
            return EncodeColor(255, 255, 255);
        }

        public static Color LightBlue()
        {
            return EncodeColor(173, 216, 230);
        }

        public static Color Orange()
        {
            return EncodeColor(255, 165, 0);
        }

        /// <summary>
        /// The colour at fraction t of the way from fromColor to toColor.
        /// </summary>
        public static Color GetColorOnRamp(double t, Color fromColor, Color toColor)
        {
            byte Mix(byte a, byte b) => (byte)System.Math.Round(a + (b - a) * t);
            return EncodeColor(Mix(fromColor.R, toColor.R), Mix(fromColor.G, toColor.G), Mix(fromColor.B, toColor.B));
        }
    }
}
