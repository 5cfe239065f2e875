/*
 * Places either its own child controls or an outside Path on screen at a projected 3D point. It
 * keeps the world point given at construction. Each SetProjection call stores the new screen
 * position, hides the element when its depth lies outside [0, 1], and otherwise translates it so
 * its centre sits on that position. When it wraps a Path, visibility, z-order and translation go
 * to the Path as well as or instead of this Grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Xna.Framework;

namespace CalibratedCompassApp
{
    class ProjectedUiElement : Grid
    {
        /// <summary>
        /// Last projected screen position, stored even when the element is hidden.
        /// </summary>
        public Vector3 Projected { get { return _projected; } }
        protected Vector3 _projected;

        private Vector3 point;
        public Vector3 Point { get { return this.point; } }

        /// <summary>
        /// Set true only by the Path constructor; it makes visibility and translation target
        /// existingElement.
        /// </summary>
        private bool isExistingElement;
        private UIElement existingElement;

        /// <summary>
        /// Hides Grid.Visibility, so the forwarding applies only when the caller's reference is
        /// typed as ProjectedUiElement.
        /// </summary>
        public new System.Windows.Visibility Visibility 
        {
            get
            {
                if (this.isExistingElement)
                {
                    return existingElement.Visibility;
                }
                else
                {
                    return base.Visibility;
                }
            }
            set
            {
                if (this.isExistingElement)
                {
                    existingElement.Visibility = value;
                }
                else
                {
                    base.Visibility = value;
                }
            }
        }

        public int ZIndex
        {
            get
            {
                // Read from the Grid itself; the setter writes the Grid and, when wrapping a Path,
                // the Path too.
                return (int)GetValue(Canvas.ZIndexProperty);
            }
            set
            {
                if (this.isExistingElement)
                {
                    existingElement.SetValue(Canvas.ZIndexProperty, value);
                }
                SetValue(Canvas.ZIndexProperty, value);
            }
        }

        public ProjectedUiElement(Border border, Vector3 position) : this(position)
        {
            this.Children.Add(border);
        }

        public ProjectedUiElement(Vector3 position)
        {
            this.isExistingElement = false;
            this.point = position;

            // Starts collapsed until the first projection places it. In the Path constructor this
            // runs while isExistingElement is still false, so the Grid itself is collapsed.
            this.Visibility = System.Windows.Visibility.Collapsed;
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
        }

        public ProjectedUiElement(Path path, Vector3 position)
            : this(position)
        {
            this.isExistingElement = true;
            this.existingElement = path;

            this.Width = path.Width;
            this.Height = path.Height;

            path.Visibility = System.Windows.Visibility.Collapsed;
        }

        internal void SetTranslateTransform(Vector3 projected)
        {
            var transform = new TranslateTransform();

            if (this.isExistingElement)
            {
                // Subtracting half the rendered size centres the element on the point: a
                // projection at (200, 300) with a 60 x 30 render size gives a translation of (170,
                // 285).
                transform.X = projected.X - (this.existingElement.RenderSize.Width / 2.0);
                transform.Y = projected.Y - (this.existingElement.RenderSize.Height / 2.0);
                this.existingElement.RenderTransform = transform;
                return;
            }
            
            transform.X = projected.X - (this.RenderSize.Width / 2.0);
            transform.Y = projected.Y - (this.RenderSize.Height / 2.0);
            this.RenderTransform = transform;
        }

        internal void SetProjection(Vector3 projected)
        {
            this._projected = projected;

            // Depth below 0 or above 1 lies outside the near and far planes, which includes points
            // behind the viewer.
            if (projected.Z > 1 || projected.Z < 0)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            this.Visibility = System.Windows.Visibility.Visible;

            SetTranslateTransform(projected);
        }
    }
}
