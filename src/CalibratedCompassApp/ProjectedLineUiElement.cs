/*
 * Draws a 5-pixel yellow line between two ProjectedUiElement instances and adds it to its own
 * Children. The line first joins the two elements' Point values. Each Update call then moves its
 * ends to the elements' Projected values, so the line follows them only when Update is run again.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace CalibratedCompassApp
{
    class ProjectedLineUiElement : ProjectedUiElement
    {
        private ProjectedUiElement previousElement;
        private ProjectedUiElement element;
        private Line line;

        /// <summary>
        /// The base constructor receives the second element's Point, which is the line's end.
        /// </summary>
        public ProjectedLineUiElement(ProjectedUiElement previousElement, ProjectedUiElement element)
            : base(element.Point)
        {
            this.previousElement = previousElement;

            this.element = element;
            line = new Line();
            line.X1 = previousElement.Point.X;
            line.Y1 = previousElement.Point.Y;
            line.X2 = element.Point.X;
            line.Y2 = element.Point.Y;
            line.Stroke = new SolidColorBrush(Colors.Yellow);
            line.StrokeThickness = 5;
            Children.Add(line);
        }

        public void Update()
        {
            line.X1 = previousElement.Projected.X;
            line.Y1 = previousElement.Projected.Y;
            line.X2 = element.Projected.X;
            line.Y2 = element.Projected.Y;
        }
    }
}
