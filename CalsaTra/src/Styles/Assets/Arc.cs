/*
 * Draws a circular arc centred in the element, running counterclockwise from StartAngle to
 * EndAngle, with both read as degrees. Both properties use AffectsRender, so changing either one
 * makes WPF rebuild DefiningGeometry from the current size and stroke thickness.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CalsaTra.Styles.Assets;

public sealed class Arc : Shape
{
    public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
        nameof(StartAngle),
        typeof(double),
        typeof(Arc),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(
        nameof(EndAngle),
        typeof(double),
        typeof(Arc),
        new FrameworkPropertyMetadata(Math.PI / 2, FrameworkPropertyMetadataOptions.AffectsRender));

    public double StartAngle
    {
        get => (double)GetValue(StartAngleProperty);
        set => SetValue(StartAngleProperty, value);
    }

    public double EndAngle
    {
        get => (double)GetValue(EndAngleProperty);
        set => SetValue(EndAngleProperty, value);
    }

    protected override Geometry DefiningGeometry
    {
        get
        {
            // Wraps any angle into the range 0–360 before converting it to radians, so -90 becomes
            // 270 (3π/2) and 450 becomes 90 (π/2).
            var startAngle = (StartAngle % 360 + 360) % 360 * Math.PI / 180;
            var endAngle = (EndAngle % 360 + 360) % 360 * Math.PI / 180;

            // When the end is below the start, a full turn is added so the sweep still runs
            // forward: a start of 300 and an end of 30 give an end of 390 degrees in radians.
            if (endAngle < startAngle)
            {
                endAngle += 2 * Math.PI;
            }

            var isLargeArc = endAngle - startAngle < Math.PI;
            var startPoint = Center + new Vector(Math.Cos(startAngle), Math.Sin(startAngle)) * Radius;

            var segment = new ArcSegment(
                Center + new Vector(Math.Cos(endAngle), Math.Sin(endAngle)) * Radius,
                new Size(Radius, Radius),
                0,
                isLargeArc,
                SweepDirection.Counterclockwise,
                true);

            // The figure is left open, so no chord is drawn back to the start point.
            var figure = new PathFigure(startPoint, [segment], false);
            return new PathGeometry([figure], FillRule.EvenOdd, null);
        }
    }

    static Arc()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(Arc),
            new FrameworkPropertyMetadata(typeof(Arc)));
    }

    private Point Center => new(ActualWidth / 2, ActualHeight / 2);

    /// <summary>
    /// Subtracting half the stroke keeps the stroke inside the bounds, so 100×80 with a stroke of
    /// 10 gives 35; the result is clamped at zero.
    /// </summary>
    private double Radius => Math.Max(0, Math.Min(ActualWidth, ActualHeight) / 2 - StrokeThickness / 2);
}
