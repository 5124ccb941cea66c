// Stand-in for the AvaloniaProgressRing package's ProgressRing that CALRORIX uses (MainWindow.axaml,
// the splash window), holding only the members the program uses: the control itself and its
// IsActive property (Width, Height, Foreground, alignment and Margin come from Avalonia). The
// package is not served here. On this machine it does not spin: while IsActive is true it draws a
// still three-quarter ring in its Foreground brush, and nothing while IsActive is false.
using System;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace AvaloniaProgressRing
{
    public class ProgressRing : TemplatedControl
    {
        public static readonly StyledProperty<bool> IsActiveProperty =
            AvaloniaProperty.Register<ProgressRing, bool>(nameof(IsActive), true);

        static ProgressRing()
        {
            AffectsRender<ProgressRing>(IsActiveProperty, ForegroundProperty);
        }

        public bool IsActive
        {
            get => GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);
            double size = Math.Min(Bounds.Width, Bounds.Height);
            if (!IsActive || Foreground == null || size <= 0)
            {
                return;
            }

            double thickness = Math.Max(1, size / 10);
            double radius = (size - thickness) / 2;
            Point center = new Point(Bounds.Width / 2, Bounds.Height / 2);

            StreamGeometry arc = new StreamGeometry();
            using (StreamGeometryContext g = arc.Open())
            {
                // From the top, clockwise, to the left: three quarters of the circle.
                g.BeginFigure(new Point(center.X, center.Y - radius), false);
                g.ArcTo(new Point(center.X - radius, center.Y), new Size(radius, radius), 0, true, SweepDirection.Clockwise);
                g.EndFigure(false);
            }
            context.DrawGeometry(null, new Pen(Foreground, thickness, lineCap: PenLineCap.Round), arc);
        }
    }
}
