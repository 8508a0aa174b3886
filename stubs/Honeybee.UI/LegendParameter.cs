// Stand-in for Honeybee.UI (a library of Eto dialogs): legend settings and value-to-colour mapping. Working part, see README.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Newtonsoft.Json;

namespace Honeybee.UI
{
    /// <summary>A colour legend: value range, colours, and its place and look on screen (pixels).</summary>
    public class LegendParameter
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new ColorConverter() },
        };

        /// <summary>For JSON.</summary>
        [JsonConstructor]
        private LegendParameter() { }

        /// <summary>A legend over a value range with the default colours and layout.</summary>
        public LegendParameter(double min, double max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>Lowest value (first colour).</summary>
        public double Min { get; set; }

        /// <summary>Highest value (last colour).</summary>
        public double Max { get; set; }

        /// <summary>Colours from Min to Max (blue to red by default).</summary>
        public List<Color> Colors { get; set; } = new List<Color>
        {
            Color.FromArgb(49, 54, 149, 255), Color.FromArgb(69, 117, 180, 255), Color.FromArgb(116, 173, 209, 255),
            Color.FromArgb(171, 217, 233, 255), Color.FromArgb(254, 224, 144, 255), Color.FromArgb(253, 174, 97, 255),
            Color.FromArgb(244, 109, 67, 255), Color.FromArgb(215, 48, 39, 255),
        };

        /// <summary>Smooth gradient (true) or one colour per segment (false).</summary>
        public bool Continuous { get; set; } = true;

        /// <summary>Number of segments (labels) of the legend.</summary>
        public int NumSegment { get; set; } = 11;

        /// <summary>Decimal places of the labels.</summary>
        public int DecimalPlaces { get; set; } = 2;

        /// <summary>Title shown with the legend.</summary>
        public string Title { get; set; } = "";

        /// <summary>Unit shown after the title.</summary>
        public string Unit { get; set; } = "";

        /// <summary>Whether the labels are text values instead of numbers.</summary>
        public bool StringValues { get; set; }

        /// <summary>Left edge on screen.</summary>
        public int X { get; set; } = 50;

        /// <summary>Top edge on screen.</summary>
        public int Y { get; set; } = 50;

        /// <summary>Width of the colour bar.</summary>
        public int Width { get; set; } = 25;

        /// <summary>Height (length) of the colour bar.</summary>
        public int Height { get; set; } = 400;

        /// <summary>Horizontal bar (length along x) instead of vertical.</summary>
        public bool Horizontal { get; set; }

        /// <summary>Label font height.</summary>
        public int FontHeight { get; set; } = 12;

        /// <summary>Label colour.</summary>
        public Color FontColor { get; set; } = Color.FromArgb(0, 0, 0, 255);

        /// <summary>The colour bar's rectangle on screen.</summary>
        [JsonIgnore]
        public System.Drawing.Rectangle GetBoundary => Horizontal
            ? new System.Drawing.Rectangle(X, Y, Height, Width)
            : new System.Drawing.Rectangle(X, Y, Width, Height);

        /// <summary>The colour of a value: interpolated along the colours (snapped to segments when not continuous); out-of-range values take the end colours.</summary>
        public Color CalColor(double value)
        {
            var colors = Colors ?? new List<Color>();
            if (colors.Count == 0)
                return FontColor;
            var range = Max - Min;
            var t = range == 0 || double.IsNaN(value) ? 0 : Math.Max(0, Math.Min(1, (value - Min) / range));
            if (!Continuous && NumSegment > 1)
                t = Math.Min(NumSegment - 1, Math.Floor(t * NumSegment)) / (NumSegment - 1);
            var pos = t * (colors.Count - 1);
            var i = Math.Min((int)pos, colors.Count - 2);
            if (i < 0)
                return colors[0];
            var f = (float)(pos - i);
            Color a = colors[i], b = colors[i + 1];
            return new Color(a.R + (b.R - a.R) * f, a.G + (b.G - a.G) * f, a.B + (b.B - a.B) * f, a.A + (b.A - a.A) * f);
        }

        /// <summary>Deep copy.</summary>
        public LegendParameter Duplicate() => FromJson(ToJson());

        /// <summary>Writes the legend to JSON (colours as #AARRGGBB).</summary>
        public string ToJson() => JsonConvert.SerializeObject(this, _settings);

        /// <summary>Reads a legend from JSON.</summary>
        public static LegendParameter FromJson(string json) => JsonConvert.DeserializeObject<LegendParameter>(json, _settings);

        /// <summary>Writes Eto colours as hex text.</summary>
        private class ColorConverter : JsonConverter<Color>
        {
            public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer) => writer.WriteValue(value.ToHex(true));

            public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
                => Color.Parse((string)reader.Value);
        }
    }
}
