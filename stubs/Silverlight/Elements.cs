// Stand-in for the Silverlight 4 runtime (System.Windows, .Controls, .Shapes): element tree, property values, routed input; no rendering or layout.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>
    /// Models the element tree without rendering or layout. Control content and panel Children keep
    /// the Parent links, Kids walks down them for FindName, and Raise bubbles input up them until
    /// Handled. Offset stands in for layout when mouse positions are mapped by summing
    /// Canvas.Left/Top and Margin. Dependency values sit in a per-object dictionary, with the
    /// property's default as fallback.
    /// </summary>
    public enum Visibility { Visible, Collapsed }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class DependencyProperty
    {
        internal readonly object DefaultValue;
        internal DependencyProperty(object defaultValue) { DefaultValue = defaultValue; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        public object GetValue(DependencyProperty dp) { return _values.TryGetValue(dp, out var value) ? value : dp.DefaultValue; }
        public void SetValue(DependencyProperty dp, object value) { _values[dp] = value; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public bool IsHitTestVisible { get; set; } = true;
        public event MouseButtonEventHandler MouseLeftButtonDown, MouseLeftButtonUp;
        public event MouseEventHandler MouseMove, MouseLeave;
        public event KeyEventHandler KeyDown, KeyUp;
        /// <summary>
        /// Always succeeds and captures nothing: later mouse events still reach only the element
        /// they are raised on, whereas Silverlight sends them to the capturing element.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }
        public void UpdateLayout() { }

        // The route is fixed before any handler runs, as in Silverlight, so a handler that removes the
        // source from the tree does not cut the bubbling short.
        internal void Raise(string name, RoutedEventArgs e)
        {
            var route = new List<UIElement>();
            for (var el = this; el != null; el = (el as FrameworkElement)?.Parent)
                route.Add(el);
            foreach (var el in route.TakeWhile(el => !e.Handled))
            {
                switch (name)
                {
                    case "Down": el.MouseLeftButtonDown?.Invoke(el, (MouseButtonEventArgs)e); break;
                    case "Up": el.MouseLeftButtonUp?.Invoke(el, (MouseButtonEventArgs)e); break;
                    case "Move": el.MouseMove?.Invoke(el, (MouseEventArgs)e); break;
                    case "Leave": el.MouseLeave?.Invoke(el, (MouseEventArgs)e); break;
                    case "KeyDown": el.KeyDown?.Invoke(el, (KeyEventArgs)e); break;
                    case "KeyUp": el.KeyUp?.Invoke(el, (KeyEventArgs)e); break;
                }
            }
        }

        // No layout: an element's offset from the root is the sum of Canvas.Left/Top and Margin.Left/Top
        // of it and its ancestors.
        internal Point Offset()
        {
            double x = 0, y = 0;
            for (var el = this as FrameworkElement; el != null; el = el.Parent)
            {
                x += Canvas.GetLeft(el) + el.Margin.Left;
                y += Canvas.GetTop(el) + el.Margin.Top;
            }
            return new Point(x, y);
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public event RoutedEventHandler Loaded;
        internal virtual IEnumerable<FrameworkElement> Kids => Enumerable.Empty<FrameworkElement>();
        internal void RaiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }

        public object FindName(string name)
        {
            var top = this;
            while (top.Parent != null)
                top = top.Parent;
            return Find(top, name);
        }

        private static FrameworkElement Find(FrameworkElement el, string name)
        {
            return el.Name == name ? el : el.Kids.Select(kid => Find(kid, name)).FirstOrDefault(found => found != null);
        }
    }
}

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public class TextChangedEventArgs : RoutedEventArgs { }
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class Control : FrameworkElement
    {
        private object _content;
        internal object ContentValue
        {
            get { return _content; }
            set
            {
                if (_content is FrameworkElement old)
                    old.Parent = null;
                _content = value;
                if (value is FrameworkElement el)
                    el.Parent = this;
            }
        }
        internal override IEnumerable<FrameworkElement> Kids => _content is FrameworkElement el ? new[] { el } : base.Kids;
    }

    public class ContentControl : Control
    {
        public object Content { get { return ContentValue; } set { ContentValue = value; } }
    }

    public class UserControl : Control
    {
        public UIElement Content { get { return (UIElement)ContentValue; } set { ContentValue = value; } }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void OnClick() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class Label : ContentControl
    {
        public void Refresh() { }
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }
        /// <summary>
        /// Stores the offset as given, without the clamping to the scrollable range that
        /// Silverlight applies.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = offset; }
    }

    public class TextBox : Control
    {
        private string _text = string.Empty;
        public event TextChangedEventHandler TextChanged;
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;
                _text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }
    }

    public class ItemCollection : List<object> { }

    public class ComboBox : Control
    {
        private int _selectedIndex = -1;
        public ItemCollection Items { get; } = new ItemCollection();
        public event SelectionChangedEventHandler SelectionChanged;
        public object SelectedItem => _selectedIndex < 0 ? null : Items[_selectedIndex];
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                    return;
                _selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _owner;
        internal UIElementCollection(FrameworkElement owner) { _owner = owner; }

        /// <summary>
        /// An element that already has a parent is re-parented here without a check; Silverlight
        /// throws instead.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            ((FrameworkElement)item).Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            ((FrameworkElement)this[index]).Parent = null;
            base.RemoveItem(index);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<FrameworkElement> Kids => Children.Cast<FrameworkElement>();
    }

    public class Grid : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0.0);
        public static readonly DependencyProperty ZIndexProperty = new DependencyProperty(0);
        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
    }

    public class Ellipse : Shape { }

    public class Rectangle : Shape { }

    public class Polygon : Shape
    {
        public PointCollection Points { get; set; } = new PointCollection();
    }

    public class Polyline : Shape
    {
        public PointCollection Points { get; set; } = new PointCollection();
    }
}
