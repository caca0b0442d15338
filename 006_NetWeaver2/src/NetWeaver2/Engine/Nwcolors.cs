/*
 * Static color helpers built on TLannenoColors. They map values in the range -1 to +1 to colors
 * and lighten the result toward white by a fraction dd between 0 and 1. Legend picks from a
 * palette the caller supplies, using break values, and falls back to StopLightRamp when no palette
 * is given. double.MaxValue is treated as "no value": white in Legend, orange in NonBoolean.
 */
using JalveLia.Colors;
using System;
using System.Drawing;

namespace NetWeaver2.Engine
{
    //******************************************************
    //
    // Values of 'x' are expected to be in range -1 to +1
    //
    //******************************************************
    /// Serves as a store for all Colors conversion routines used by UI
    public class NwColors : TLannenoColors
    {
        public static Color BW()
        {
            return White();
        }

        /// <summary>
        /// Each channel moves toward 255 by the fraction dd. Example: red 100 with dd 0.5 becomes
        /// 100 + Math.Round(77.5) = 178. A dd of 1 or more gives white, and a dd of 0 or less
        /// returns the color unchanged.
        /// </summary>
        public static Color DataDissatisfactionAdjustedColor(Color color, double dd)
        {
            Color retVal;
            byte red = (byte)0, green = (byte)0, blue = (byte)0;

            if (dd >= 1.0d)
            {
                retVal = White();
            }
            else if (dd <= 0.0d)
            {
                retVal = color;
            }
            else
            {
                DecodeColor(color, ref red, ref green, ref blue);
                red += Convert.ToByte(Math.Round((255 - red) * dd));
                green += Convert.ToByte(Math.Round((255 - green) * dd));
                blue += Convert.ToByte(Math.Round((255 - blue) * dd));
                retVal = EncodeColor(red, green, blue);
            }
            return retVal;
        }

        public static Color DataDissatisfactionAdjustedColor(byte r, byte g, byte b, double dd)
        {
            Color retVal;
            if (dd >= 1.0d)
            {
                retVal = White();
            }
            else if (dd <= 0.0d)
            {
                retVal = EncodeColor(r, g, b);
            }
            else
            {
                r += Convert.ToByte(Math.Round((255 - r) * dd));
                g += Convert.ToByte(Math.Round((255 - g) * dd));
                b += Convert.ToByte(Math.Round((255 - b) * dd));
                retVal = EncodeColor(r, g, b);
            }
            return retVal;
        }

        /// <summary>
        /// A positive x scales green, a negative x scales red, and x of exactly 0 gives black.
        /// Magnitudes beyond 1 are capped at 255. For example, x = 0.5 gives green 128.
        /// </summary>
        public static Color Legacy(double x)
        { /* red green */
            byte red, green;
            if (x > 0.0d)
            {
                red = (byte)0;
                green = (x <= 1.0d) ? (Convert.ToByte(Math.Round((255) * x))) : ((byte)(255));
            }
            else if (x >= 0.0d)
            {
                red = 0;
                green = 0;
            }
            else
            {
                green = (byte)0;
                red = (x >= -1.0) ? (Convert.ToByte(Math.Round((255) * -x))) : ((byte)(255));
            }
            return EncodeColor(red, green, (byte)(0));
        }

        public static Color Legend(double x, double dd, Color[] colors, double[] breaks)
        {
            Color retVal;
            int c;
            if (colors is null)
                c = 0;
            else
                c = colors.Length;
            int nColors = c;
            if (nColors == 0)
            {
                retVal = StopLightRamp(x, dd);
            }
            else if (x != double.MaxValue)
            {
                // The walk advances while x is at or above the current break and stops at the last
                // color. Example: 3 colors with breaks 0 and 0.5 give colors[0] for -0.3,
                // colors[1] for 0.2 and colors[2] for 0.7. breaks needs at least nColors - 1
                // entries.
                Color color = colors[nColors - 1];
                {
                    int stop = nColors - 2;
                    int linePass = 0;
                    if (linePass <= stop)
                    {
                        stop++;
                        while (x >= breaks[linePass])
                        {
                            linePass++;
                            if (linePass == stop) break;
                        }

                        color = colors[linePass];
                    }
                }
                retVal = DataDissatisfactionAdjustedColor(color, dd);
            }
            else
            {
                retVal = White();
            }
            return retVal;
        }

        public static Color NonBoolean(double x)
        {
            // Orange marks double.MaxValue; any other value is light blue.
            Color retVal = (x != double.MaxValue) ? (LightBlue()) : (Orange());
            return retVal;
        }

        public static Color StopLightClasses(double x, double dd)
        {
            byte red, green;
            double boundary = DSession.gBooleanMiddleClassPercent / 100;
            // Above the boundary is green, within plus or minus the boundary is yellow (red plus
            // green), and below it is red. The result is then lightened by dd.
            if (x > boundary)
            {
                red = (byte)0;
                green = (byte)255;
            }
            else if (x >= -boundary)
            {
                red = (byte)255;
                green = (byte)255;
            }
            else
            {
                red = (byte)255;
                green = (byte)0;
            }
            return DataDissatisfactionAdjustedColor(red, green, (byte)0, dd);
        }

        public static Color StopLightRamp(double x, double dd)
        {
            byte red, green;
            // Example: x = -0.5 gives red 255 and green 128; x = 0.25 gives green 255 and red 191.
            if (x < 0)
            {
                red = (byte)255;
                green = (x <= -1.0d) ? ((byte)0) : (Convert.ToByte(Math.Round(255 * (1 + x))));
            }
            else
            {
                green = (byte)255;
                red = (x >= 1.0d) ? ((byte)0) : (Convert.ToByte(Math.Round(255 * (1 - x))));
            }
            return DataDissatisfactionAdjustedColor(red, green, (byte)0, dd);
        }

        public static Color TruenessToColor(double aTrueness, Color fColor, Color uColor, Color trColor)
        {
            Color retVal;
            // At 0 the result is uColor; values at or beyond -1 and 1 give fColor and trColor.
            // Values in between are placed on a ramp from uColor toward the end color by their
            // magnitude.
            if (aTrueness == 0)
                retVal = uColor;
            else if (aTrueness <= -1.0)
                retVal = (fColor);
            else if (aTrueness >= 1.0)
                retVal = (trColor);
            else if (aTrueness < 0.0)
                retVal = (GetColorOnRamp(-aTrueness, uColor, fColor));
            else
                retVal = (GetColorOnRamp(aTrueness, uColor, trColor));
            return retVal;
        }
    }
}
