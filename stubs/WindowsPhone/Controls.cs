// Stand-in of the Silverlight controls and shapes that the app names: plain properties and events,
// with the content each one holds, so the host can walk and print the tree.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum TextWrapping { NoWrap, Wrap }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }

        /// <summary>
        /// Sets the parent without checking whether the element already has one, unlike
        /// Silverlight, which throws when an element is added under a second parent.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            item.VisualParent = this.owner;
            (item as FrameworkElement)?.RefreshBindings();
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { this.Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> VisualChildren { get { return this.Children; } }
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty ZIndexProperty = new DependencyProperty(0);
    }

    public class Border : FrameworkElement
    {
        private UIElement child;
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public CornerRadius CornerRadius { get; set; }

        public UIElement Child
        {
            get { return this.child; }
            set
            {
                this.child = value;
                value.VisualParent = this;
            }
        }

        internal override IEnumerable<UIElement> VisualChildren { get { return this.child == null ? base.VisualChildren : new[] { this.child }; } }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class Control : FrameworkElement
    {
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public Brush Foreground { get; set; }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return this.content; }
            set
            {
                this.content = value;
                if (value is UIElement element)
                {
                    element.VisualParent = this;
                }
            }
        }

        internal override IEnumerable<UIElement> VisualChildren { get { return this.content is UIElement e ? new[] { e } : base.VisualChildren; } }
    }

    public class UserControl : ContentControl { }

    public class ButtonBase : ContentControl
    {
        public ICommand Command { get; set; }
        public event RoutedEventHandler Click;

        internal virtual void PerformClick()
        {
            this.Click?.Invoke(this, new RoutedEventArgs());
            if (this.Command != null && this.Command.CanExecute(null))
            {
                this.Command.Execute(null);
            }
        }
    }

    public class Button : ButtonBase { }
    public class HyperlinkButton : ButtonBase { }

    public class CheckBox : ButtonBase
    {
        private bool? isChecked = false;
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return this.isChecked; }
            // Raises Checked or Unchecked on every set, even when the value is unchanged, and
            // raises Unchecked for null, unlike Silverlight, which raises them only on a change
            // and raises Indeterminate for null.
            set
            {
                this.isChecked = value;
                (value == true ? this.Checked : this.Unchecked)?.Invoke(this, new RoutedEventArgs());
            }
        }

        internal override void PerformClick()
        {
            this.IsChecked = this.IsChecked != true;
            base.PerformClick();
        }
    }

    public class ItemsControl : Control
    {
        public IList Items { get; } = new List<object>();
    }

    public class ListBox : ItemsControl
    {
        /// <summary>
        /// Setting it raises no selection-changed event, unlike Silverlight's ListBox.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;
    }

    public class ListBoxItem : ContentControl { }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class Ellipse : Shape { }
    public class Rectangle : Shape { }
    public class Path : Shape { }

    public class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }
}

namespace Microsoft.Expression.Shapes
{
    public class RegularPolygon : System.Windows.Shapes.Shape
    {
        public double InnerRadius { get; set; }
        public double PointCount { get; set; }
    }
}
