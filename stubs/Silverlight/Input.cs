// Stand-in for the Silverlight 4 runtime (System.Windows.Input) and the plug-in's input: events that tests and hosts raise on elements.
using System.Collections.Generic;
using System.Windows.Controls;

namespace System.Windows.Input
{
    public enum Key { None, Shift }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position;
        public StylusDevice StylusDevice => new StylusDevice(this);

        // Relative to the given element; null gives the position in the root's coordinates.
        public Point GetPosition(UIElement relativeTo)
        {
            var offset = relativeTo?.Offset() ?? new Point();
            return new Point(Position.X - offset.X, Position.Y - offset.Y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs { }

    public class StylusDevice
    {
        private readonly MouseEventArgs _args;
        internal StylusDevice(MouseEventArgs args) { _args = args; }

        public StylusPointCollection GetStylusPoints(UIElement relativeTo)
        {
            var position = _args.GetPosition(relativeTo);
            return new StylusPointCollection { new StylusPoint(position.X, position.Y) };
        }
    }

    public struct StylusPoint
    {
        public StylusPoint(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class StylusPointCollection : List<StylusPoint> { }
}

namespace Silverlight.StandIn
{
    using System.Windows;
    using System.Windows.Input;

    // What the user does, raised on an element. A mouse position (x, y) is relative to the top-left corner
    // of the element it is raised on; the element's place in the root is the sum of Canvas.Left/Top and
    // Margin.Left/Top of it and its ancestors (no layout). Mouse and key events bubble to the parents.
    public static class UserInput
    {
        public static void LeftButtonDown(UIElement element, double x, double y) { Mouse(element, "Down", new MouseButtonEventArgs(), x, y); }
        public static void LeftButtonUp(UIElement element, double x, double y) { Mouse(element, "Up", new MouseButtonEventArgs(), x, y); }
        public static void MouseMove(UIElement element, double x, double y) { Mouse(element, "Move", new MouseEventArgs(), x, y); }
        public static void MouseLeave(UIElement element) { Mouse(element, "Leave", new MouseEventArgs(), 0, 0); }

        public static void LeftClick(UIElement element, double x, double y)
        {
            LeftButtonDown(element, x, y);
            LeftButtonUp(element, x, y);
        }

        public static void KeyDown(UIElement element, Key key) { element.Raise("KeyDown", new KeyEventArgs { Key = key }); }
        public static void KeyUp(UIElement element, Key key) { element.Raise("KeyUp", new KeyEventArgs { Key = key }); }
        public static void Click(Button button) { button.OnClick(); }
        public static void Type(TextBox textBox, string text) { textBox.Text = text; }
        public static void Choose(ComboBox comboBox, object item) { comboBox.SelectedIndex = comboBox.Items.IndexOf(item); }

        private static void Mouse(UIElement element, string name, MouseEventArgs e, double x, double y)
        {
            var offset = element.Offset();
            e.Position = new Point(offset.X + x, offset.Y + y);
            element.Raise(name, e);
        }
    }
}
