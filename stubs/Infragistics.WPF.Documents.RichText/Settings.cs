// Stand-in for the control library's rich text settings types (CharacterSettings, FontSettings,
// DocumentSettings, ParagraphSettings, ColorInfo, Extent, ExtentUnitType): plain holders of the values set.
using System.Windows.Media;

namespace Infragistics.Documents.RichText
{
    public class CharacterSettings
    {
        public ColorInfo Color { get; set; }

        public Extent? FontSize { get; set; }

        public FontSettings FontSettings { get; set; }
    }

    public class FontSettings
    {
        /// <summary>Font name used for ASCII characters.</summary>
        public string Ascii { get; set; }
    }

    public class DocumentSettings
    {
        public ColorInfo Background { get; set; }
    }

    public class ParagraphSettings
    {
    }

    public class ColorInfo
    {
        public ColorInfo(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        public static implicit operator ColorInfo(Color color) => new ColorInfo(color);
    }

    public enum ExtentUnitType
    {
        Point
    }

    public readonly struct Extent
    {
        public Extent(double value, ExtentUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; }

        public ExtentUnitType UnitType { get; }
    }
}
