// Stand-in for the Silverlight 4 runtime (System.Windows.Media, .Imaging, .Documents, .Ink, .Animation): brushes, colours, points and image sources as plain values.
using System.Collections.Generic;

namespace System.Windows.Media
{
    /// <summary>
    /// Plain values with no drawing; Colors has only five named colours, so XAML colour names
    /// beyond these cannot be resolved.
    /// </summary>
    public enum Stretch { None, Fill }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
    }

    public static class Colors
    {
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color LightGray => Color.FromArgb(255, 211, 211, 211);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class ImageSource { }

    public class PointCollection : List<Point> { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public sealed class Storyboard { }
}

namespace System.Windows.Documents
{
    public sealed class LineBreak { }
}

namespace System.Windows.Ink
{
    public sealed class DrawingAttributes { }
}
