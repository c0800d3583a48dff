/*
 * Turns numeric values into display colors: a ColorMap holds a value range, a palette choice, an
 * interval count, a reverse flag and an opacity, and caches a Colors array with one color per
 * interval. Each public property setter goes through NotifyChanged, which rebuilds Colors via
 * Regen, GetColors and GetStandardPalette before raising PropertyChanged and, except for the
 * derived Name notice, ColormapChanged. GetColorForValue clamps a value to the range and returns
 * the color of its interval. The static palette builders either compute channel ramps in code or
 * resample an RGB table read from a text resource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Insight.Common;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Insight.Properties;


namespace Insight.UserInterface
{
    [Serializable, DisplayName("Color Map")]
    public class ColorMap : INotifyPropertyChanged
    {
        
        
        /// <summary>
        /// Number of equal bins across MinValue..MaxValue; Regen builds exactly this many colors
        /// and GetColorForValue indexes them from 0 to NumIntervals - 1.
        /// </summary>
        protected int numIntervals = 128;
        [Browsable(false)]
        public virtual int NumIntervals
        {
            get
            {
                return numIntervals;
            }
            set
            {
                numIntervals = value;
                NotifyChanged("NumIntervals",true);
                // Name embeds the interval count, so it is announced too, with fireChanged false
                // so ColormapChanged fires only for NumIntervals.
                NotifyChanged("Name", false);
            }
        }

        /// <summary>
        /// Built from the palette's StandardColorMapNames entry, the interval count and the reverse
        /// flag, e.g. Jet, 128, reversed gives "Jet128 Reversed"; a palette missing from the table
        /// makes the lookup throw.
        /// </summary>
        [Browsable(false)]
        public string Name { get { return StandardColorMapNames[palette] + NumIntervals.ToString() + (Reversed ? " Reversed" : ""); } }

        protected Colormap palette;
        [Category("Colors"), DisplayName("Palette"),PropertyOrder(1)]
        public virtual Colormap Palette
        {
            get
            {
                return palette;
            }
            set
            {
                palette = value;
                NotifyChanged("Palette",true);
                NotifyChanged("Name", false);
            }
        }

        protected bool reversed;
        [Category("Colors"), DisplayName("Reverse Palette"), PropertyOrder(2)]
        public bool Reversed
        {
            get
            {
                return reversed;
            }
            set
            {
                reversed = value;
                NotifyChanged("Reversed",true);
                NotifyChanged("Name", false);
            }
        }

        protected double minValue;
        [Category("Range"), DisplayName("Minimum Value"), PropertyOrder(3)]
        public virtual double MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
                // Keeps MaxValue at or above MinValue: a minimum raised past the maximum pushes
                // the maximum one unit higher, e.g. 0..1 with MinValue 5 becomes 5..6. Equal
                // limits are left alone.
                if (minValue > MaxValue) MaxValue = minValue + 1;
                NotifyChanged("MinValue",true);
            }
        }

        protected double maxValue=1;
        [Category("Range"), DisplayName("Maximum Value"), PropertyOrder(4)]
        public virtual double MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
                // Mirror rule: a maximum lowered below the minimum drags the minimum one unit
                // under it, e.g. 0..1 with MaxValue -3 becomes -4..-3.
                if (maxValue < MinValue) MinValue = maxValue - 1;
                NotifyChanged("MaxValue",true);
            }
        }

        [Browsable(false)]
        internal Color[] Colors { get { return colors; } set { colors = value; } }
        /// <summary>
        /// Width of one bin, e.g. range 0..10 over 128 intervals gives 0.078125.
        /// </summary>
        [Browsable(false)]
        internal double Interval { get { return Range / NumIntervals; } }
        [Browsable(false)]
        internal double Range { get { return (MaxValue - MinValue); } }

        protected int alpha = 255;
        [Category("Colors"), DisplayName("Opacity"), Description("The alpha-channel, from 0 (fully transparent) to 255 (fully opaque)")]
        public int Alpha
        {
            get
            {
                return alpha;
            }
            set
            {
                // Out-of-range input is clamped, not rejected: 300 becomes 255 and -5 becomes 0.
                if (value < 0)
                    alpha = 0;
                else if (value > 255)
                    alpha = 255;
                else
                    alpha = value;

                NotifyChanged("Alpha",true);
            }
        }


        internal ColorMap(Colormap palette = Colormap.Jet, int numIntervals = 128)
        {
            NumIntervals = numIntervals;
            Palette = palette;
            Regen();
        }

        internal ColorMap(ColorMap another):this(another, another.NumIntervals)
        {}
        /// <summary>
        /// Copies another map's settings with its own interval count and builds a new Colors array
        /// from the palette, so colors changed by MakeGrayscale are not carried over. Equal source
        /// limits give a copy one unit wider, e.g. 5..5 becomes 5..6.
        /// </summary>
        internal ColorMap(ColorMap another, int numIntervals)
        {
            NumIntervals = numIntervals;
            Palette = another.Palette;
            Reversed = another.reversed;
            MinValue = another.MinValue;
            MaxValue = another.MaxValue != another.MinValue ? another.MaxValue : another.MaxValue + 1;
            Alpha = another.Alpha;
            Regen();
        }
        
        internal virtual void Regen()
        {
            Colors = GetColors();
        }

        /// <summary>
        /// Values at or past either limit take the end colors; inside, the bin is the floor of
        /// NumIntervals times the fraction of the range, e.g. 0..10 with 128 intervals maps 2.5 to
        /// 128 * 0.25 = index 32. When MinValue equals MaxValue every value meets one of the first
        /// two tests, so the division is never reached.
        /// </summary>
        internal virtual Color GetColorForValue(double value)
        {
            if (value >= MaxValue)
                return Colors[NumIntervals-1];
            else if (value <= MinValue)
                return Colors[0];
            else
                return Colors[(int)(NumIntervals * (value - MinValue) / (MaxValue - MinValue))];
        }

        protected Color[] colors;

        internal double[] GetValues() { return GetValues(NumIntervals); }
        internal double[] GetValues(int numIntervals) { return GetValues(MinValue, MaxValue, numIntervals); }
        /// <summary>
        /// Asks Utilities.linspace for numIntervals + 1 points between the limits, one per interval
        /// edge, so 4 intervals yield five values.
        /// </summary>
        internal double[] GetValues(double minValue, double maxValue, int numIntervals)
        {
            return Utilities.linspace(minValue, maxValue, numIntervals + 1, true);
        }

        internal Color[] GetColors()
        {
            return GetColors(NumIntervals);
        }
        /// <summary>
        /// The palette arrives already at the current Alpha; a reversed map flips that fresh array
        /// in place, so Colors[0] still belongs to MinValue.
        /// </summary>
        internal Color[] GetColors(int numIntervals)
        {
            var colormap = GetStandardPalette(Palette, numIntervals, Alpha);
            if (Reversed)
                Array.Reverse(colormap);
            return colormap;
        }

        /// <summary>
        /// Edits the cached colors in place; the next property change runs Regen and rebuilds them
        /// from the palette, dropping the grayscale.
        /// </summary>
        internal void MakeGrayscale()
        {
            for (int i=0; i<Colors.Length; i++)
            {
                Colors[i] = Utilities.MakeGrayscale(Colors[i]);
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        public event PropertyChangedEventHandler ColormapChanged;


        /// <summary>
        /// Regen runs first so handlers that read Colors or call GetColorForValue get the updated
        /// colors; ColormapChanged is raised only when fireChanged is true.
        /// </summary>
        internal virtual void NotifyChanged(string propertyName, bool fireChanged = false)
        {
            Regen();
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
            if (fireChanged && ColormapChanged != null)
                ColormapChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Display names read by Name and so by ToString; there is an entry for every case
        /// GetStandardPalette handles.
        /// </summary>
        public static Dictionary<Colormap, string> StandardColorMapNames = new Dictionary<Colormap, string>(18)
            { 
                {Colormap.Jet,"Jet" },
                {Colormap.Parula,"Parula" },
                {Colormap.Viridis,"Viridis" },
                {Colormap.Plasma,"Plasma" },
                {Colormap.Magma,"Magma" },
                {Colormap.Inferno,"Inferno" },
                {Colormap.BlackBody,"Black Body" },
                {Colormap.Kindlmann,"Kindlmann" },
                {Colormap.ExtendedKindlmann,"Extended Kindlmann" },
                {Colormap.Spring,"Spring" },
                {Colormap.Summer,"Summer" },
                {Colormap.Autumn,"Autumn" },
                {Colormap.Winter,"Winter" },
                {Colormap.Hot,"Hot" },
                {Colormap.Cool,"Cool" },
                {Colormap.Gray,"Gray" },
                {Colormap.Jet2,"Jet2" },
                {Colormap.JetParaview,"JetParaview" }
            };

        public override string ToString()
        {
            return Name;
        }
        
        /// <summary>
        /// Every builder returns a new array of numLevels colors at the given alpha; a palette
        /// value with no case throws.
        /// </summary>
        internal static Color[] GetStandardPalette(Colormap palette, int numLevels,int alpha=255)
        {
            switch (palette)
            {
                case Colormap.Jet:
                    return Jet(numLevels,alpha);
                case Colormap.Spring:
                    return Spring(numLevels,alpha);
                case Colormap.Summer:
                    return Summer(numLevels,alpha);
                case Colormap.Autumn:
                    return Autumn(numLevels,alpha);
                case Colormap.Winter:
                    return Winter(numLevels,alpha);
                case Colormap.Hot:
                    return Hot(numLevels,alpha);
                case Colormap.Cool:
                    return Cool(numLevels,alpha);
                case Colormap.Gray:
                    return Gray(numLevels, alpha);
                case Colormap.Parula:
                    return Parula(numLevels, alpha);
                case Colormap.Viridis:
                    return Viridis(numLevels, alpha);
                case Colormap.Plasma:
                    return Plasma(numLevels, alpha);
                case Colormap.Magma:
                    return Magma(numLevels, alpha);
                case Colormap.Inferno:
                    return Inferno(numLevels, alpha);
                case Colormap.BlackBody:
                    return BlackBody(numLevels, alpha);
                case Colormap.Kindlmann:
                    return Kindlmann(numLevels, alpha);
                case Colormap.ExtendedKindlmann:
                    return ExtendedKindlmann(numLevels,alpha);
                case Colormap.Jet2:
                    return Jet2(numLevels, alpha);
                case Colormap.JetParaview:
                    return JetParaview(numLevels, alpha);
                default:
                    throw new Exception("Color Palette not initialized");
            }
        }

        
        /// <summary>
        /// rx runs linearly from 0 at the first color to 1 at the last; red stays 255 while green
        /// rises and blue falls, from 255,0,255 to 255,255,0.
        /// </summary>
        internal static Color[] Spring(int numColors=64,int alpha=255)
        {
            var colors = new Color[numColors];

            
            float rx;
            for (int i = 0; i < numColors; i++)
            {
                rx = 1f * i / (numColors - 1);
                colors[i] = Color.FromArgb(alpha, 255 * 1,(int)(255 * rx), (int)(255 * (1-rx)));
            }

            return colors;
        }

        /// <summary>
        /// Red rises 0 to 255, green 127 to 255 and blue stays 102; at rx = 0.5 the color is
        /// 127,191,102.
        /// </summary>
        internal static Color[] Summer(int numColors = 64, int alpha = 255)
        {
            var colors = new Color[numColors];
            
            float rx;
            for (int i = 0; i < numColors; i++)
            {
                rx = 1f * i / (numColors - 1);
                colors[i] = Color.FromArgb(alpha, (int)(255 * rx), (int)(255 * (1 + rx) / 2), 102);
            }

            return colors;
        }

        internal static Color[] Autumn(int numColors = 64, int alpha = 255)
        {
            var colors = new Color[numColors];

            float rx;
            for (int i = 0; i < numColors; i++)
            {
                rx = 1f * i / (numColors - 1);
                colors[i] = Color.FromArgb(alpha, 255*1,(int)(255*rx), 0);
            }

            return colors;
        }

        /// <summary>
        /// Green rises to 255 while blue falls only halfway, from 255 to 127.
        /// </summary>
        internal static Color[] Winter(int numColors = 64, int alpha = 255)
        {
            var colors = new Color[numColors];

            float rx;
            for (int i = 0; i < numColors; i++)
            {
                rx = 1f * i / (numColors - 1);
                colors[i] = Color.FromArgb(alpha, 0, (int)(255 * rx), (int)(255 * (1 - 0.5f * rx)));
            }

            return colors;
        }

        internal static Color[] Gray(int numColors=64,int alpha=255)
        {
            var colors = new Color[numColors];

            float rx;
            for (int i = 0; i < numColors; i++)
            {
                rx = 1f * i / (numColors - 1);
                colors[i] = Color.FromArgb(alpha, (int)(255 * rx), (int)(255 * rx), (int)(255 * rx));
            }

            return colors;
        }

        /// <summary>
        /// Places one shared ramp profile, rcunique, at a different offset per channel: red one
        /// edge length after green, blue one edge length before it, with each channel cut off at
        /// the ends of the output.
        /// </summary>
        internal static Color[] Jet(int numColors = 64, int alpha = 255)
        {
            var colors = new Color[numColors];
            var tColors = new int[numColors, 4];
            var rColors = new float[numColors, 3];

            // totalDistinctColors is the length of each rising or falling edge, a quarter of the
            // colors rounded up. For 64 colors it is 16 and the profile has 47 entries: 1/16 up to
            // 1, seventeen 1s in all, then down to 1/16.
            int totalDistinctColors = (int)Math.Ceiling((float)numColors / 4);
            int adj = 0;
            // When numColors % 4 == 1, e.g. 65, every channel starts one index earlier.
            if (numColors % 4 == 1) adj = 1;
            var rcunique = new float[3 * totalDistinctColors - 1];
            var redIdx = new int[rcunique.Length]; //beginning of increase from zero to one for red
            var greenIdx = new int[rcunique.Length]; //beginning of increase from zero to one for green
            var blueIdx = new int[rcunique.Length]; //end index, or when blue becomes non-zero (2nd to last non-zero channel)
            for (int i = 0; i < rcunique.Length; i++)
            {
                //shared ramp profile: rising from zero to one, a plateau at one, then falling back to zero
                if (i < totalDistinctColors)
                    rcunique[i] = (float)(i + 1) / totalDistinctColors;
                else if (i >= totalDistinctColors && i < 2 * totalDistinctColors - 1)
                    rcunique[i] = 1;
                else if (i >= 2 * totalDistinctColors - 1)
                    rcunique[i] = (float)(3 * totalDistinctColors - 1 - i) / totalDistinctColors;

                //index of the start of the green rising edge
                greenIdx[i] = (int)(Math.Ceiling((float)totalDistinctColors / 2)) - adj + i;
                //index of the start of the red rising edge
                redIdx[i] = greenIdx[i] + totalDistinctColors;
                //blue index
                blueIdx[i] = greenIdx[i] - totalDistinctColors;
            }

            // The positive blue indices run 1, 2, 3 upward, so this count equals the largest blue
            // index and makes the last blue color read the final profile entry. For 64 colors
            // blueIdx spans -8..38 and colors 0..38 read rcunique[8..46], from 9/16 down to 1/16.
            int positiveIndexCntr = 0;

            //positiveIndexCntr is the number of elements of blueIdx that are greater than zero
            for (int i = 0; i < blueIdx.Length; i++)
                if (blueIdx[i]>0)
                    positiveIndexCntr++;

            // Each index array is a run of consecutive integers, so any match gives the profile
            // position i minus the run's first index; unmatched channels stay 0. For 64 colors
            // green covers 8..54 and red 24..63, ending at 1/2.
            for (int i = 0; i < numColors; i++)
            {
                //iterate over the global array looking for matches
                //everywhere else there is a 0
                //if the index is not out of range
                for (int x = 0; x < redIdx.Length; x++)
                {
                    if (i == redIdx[x] && redIdx[x] < numColors)
                    {
                        //grab the non-zero value of the unique array for that index into rcolors
                        rColors[i, 0] = rcunique[i - redIdx[0]];
                    }
                    
                }

                for (int x = 0; x < greenIdx.Length; x++)
                {
                    if (i == greenIdx[x] && greenIdx[x] < numColors)
                    {
                        rColors[i, 1] = rcunique[i - greenIdx[0]];
                    }
                }

                for (int x = 0; x < blueIdx.Length; x++)
                {
                    if (i == blueIdx[x] && blueIdx[x] >= 0)
                    {
                        rColors[i, 2] = rcunique[rcunique.Length - 1 - positiveIndexCntr + i];
                    }
                }
            }

            //Convert rColors to tColors (Get palette into discrete format)
            for (int i = 0; i < numColors; i++)
            {
                // Column 0 holds alpha and columns 1 to 3 the channels scaled by 255 and
                // truncated, so 9/16 becomes 143.
                tColors[i, 0] = alpha;

                for (int x = 0; x < 3; x++)
                {
                    tColors[i, x + 1] = (int)(rColors[i, x] * 255);
                }
            }

            //Convert t colors into colors and put them into output
            for (int i = 0; i < numColors; i++)
            {
               colors[i] = Color.FromArgb(tColors[i,0],tColors[i,1],tColors[i,2],tColors[i,3]);
            }
            return colors;
        }

        /// <summary>
        /// inc = 3 * numColors / 8 with integer division. For 64 colors inc is 24: red climbs over
        /// colors 0..23, green over 24..47, and blue over 48..63 with divisor 16, each reaching 255
        /// at the end of its span.
        /// </summary>
        internal static Color[] Hot(int numColors=64, int alpha=255)
        {
            var colors = new Color[numColors];

            int inc = 3 * numColors / 8;

            float rx,gx,bx;
            for (int i = 0; i < numColors; i++)
            {
                if (i < inc)
                    rx = 1f* (i + 1) / inc;
                else
                    rx = 1f;

                if (i < inc)
                    gx = 0;
                else if (i >= inc && i < 2 * inc)
                    gx = 1f * (i + 1 - inc) / inc;
                else
                    gx = 1f;

                if (i < 2 * inc)
                    bx = 0;
                else
                    bx = 1f * (i+1 - 2*inc) / (numColors - 2 * inc);

                colors[i] = Color.FromArgb(alpha, (int)(255 * rx), (int)(255 * gx), (int)(255 * bx));
            }

            return colors;
        }

        /// <summary>
        /// Blue stays 255 while red rises and green falls, from 0,255,255 to 255,0,255.
        /// </summary>
        internal static Color[] Cool(int numColors = 64, int alpha = 255)
        {
            var colors = new Color[numColors];

            float rx;
            for (int i = 0; i < numColors; i++)
            {
                rx = 1f * i / (numColors - 1);
                colors[i] = Color.FromArgb(alpha,(int)(255 * rx),(int)(255 * (1-rx)),255 );
            }

            return colors;
        }

        /// <summary>
        /// This and the builders below resample an RGB table from the text resource named after the
        /// palette.
        /// </summary>
        internal static Color[] Parula(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.parula, numColors, alpha);
        }

        internal static Color[] Viridis(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.viridis, numColors, alpha);
        }

        internal static Color[] Plasma(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.plasma, numColors, alpha);
        }

        internal static Color[] Magma(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.magma, numColors, alpha);
        }

        internal static Color[] Inferno(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.inferno, numColors, alpha);
        }

        internal static Color[] BlackBody(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.blackbody, numColors, alpha);
        }

        internal static Color[] Kindlmann(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.kindlmann, numColors, alpha);
        }

        internal static Color[] ExtendedKindlmann(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.extendedkindlmann, numColors, alpha);
        }

        internal static Color[] Jet2(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.jet2, numColors, alpha);
        }

        internal static Color[] JetParaview(int numColors = 64, int alpha = 255)
        {
            return GetColormapFromCSVResource(Resources.jetParaview, numColors, alpha);
        }

        /// <summary>
        /// The resource holds numbers separated by commas and line breaks, parsed with the
        /// invariant culture and read as red, green, blue triples in 0..1; entries counts whole
        /// triples, so one or two trailing numbers are ignored.
        /// </summary>
        internal static Color[] GetColormapFromCSVResource(string resource, int numColors = 64, int alpha = 255)
        {
            var data = Array.ConvertAll(resource.Split(new[] { "\r\n", "\n", ","}, StringSplitOptions.RemoveEmptyEntries), s => double.Parse(s,NumberStyles.Any,CultureInfo.InvariantCulture));

            int entries = data.Length / 3;

            Color[] colors = new Color[numColors];

            // A single color takes the first row, since the increment 1 / (numColors - 1) needs at
            // least two colors.
            if(numColors==1)
            {
                int r = (int)(255 * data[0]);
                int g = (int)(255 * data[1]);
                int b = (int) (255 * data[2]);
                colors[0] = Color.FromArgb(alpha, r, g, b);
            }
            else
            {
                int j,r,g,b;
                int a;
                double increment = 1d / (numColors - 1);
                double x;
                for (int i = 0; i < numColors; i++)
                {
                    // Each color sits at position x along the table; j is the row below and x - j
                    // the weight toward the next row. With 256 rows and 128 colors, color 64 lands
                    // near 128.5, mixing rows 128 and 129 about evenly.
                    x = i * increment * (entries-1);
                    j = (int)x;
                    a = j * 3;
                    // Only the very end reaches the last row, where no next row exists; reading a
                    // + 3 there would run past the data.
                    if (j == (entries - 1))
                    {
                        r = (int)(255 * data[a]);
                        g = (int)(255 * data[a+1]);
                        b = (int)(255 * data[a+2]);
                    }
                    else
                    {
                        x -= j;
                        r = (int)(255 * (data[a] * (1-x) + data[a+3] * x));
                        g = (int)(255 * (data[a+1] * (1-x) + data[a+4] * x));
                        b = (int)(255 * (data[a+2] * (1-x) + data[a+5] * x));
                    }

                    colors[i] = Color.FromArgb(alpha, r, g, b);
                }
            }
            return colors;
        }

    }
}
