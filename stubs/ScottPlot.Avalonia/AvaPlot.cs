// Stand-in: a small replacement giving the ScottPlot 4 members that CALRORIX calls, drawing through
// ScottPlot 5. This file holds the Avalonia 11 control; the plot itself is in Plot.cs.
using System.IO;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ScottPlot.Control;

namespace ScottPlot.Avalonia
{
    // "Control" alone would name the namespace ScottPlot.Control here, hence global::.
    /// <summary>Shows its Plot as a picture at the control's size; Refresh() draws it again.</summary>
    public class AvaPlot : global::Avalonia.Controls.Control
    {
        private Bitmap image;

        public AvaPlot()
        {
            // SaveFig writes at the control's current size, or 600x400 before it has one.
            Plot.SizeSource = () => Bounds.Width >= 1 && Bounds.Height >= 1
                ? ((int)Bounds.Width, (int)Bounds.Height)
                : (600, 400);
        }

        public Plot Plot { get; } = new Plot();

        public Configuration Configuration { get; } = new Configuration();

        public void Refresh() => InvalidateVisual();

        public override void Render(DrawingContext context)
        {
            int w = (int)Bounds.Width, h = (int)Bounds.Height;
            if (w < 1 || h < 1)
                return;
            image?.Dispose();
            image = new Bitmap(new MemoryStream(Plot.RenderPng(w, h)));
            context.DrawImage(image, new Rect(0, 0, w, h));
        }
    }
}
