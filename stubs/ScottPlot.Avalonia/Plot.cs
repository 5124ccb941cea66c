// Stand-in: a small replacement giving the ScottPlot 4 members that CALRORIX calls, drawing through
// ScottPlot 5 (referenced under the alias SP5). ScottPlot 4 itself is not served.
extern alias SP5;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ScottPlot.Plottable;
using ScottPlot.Renderable;
using SP5Plot = SP5::ScottPlot.Plot;

namespace ScottPlot
{
    public enum MarkerShape { filledCircle }

    public class Plot
    {
        private readonly List<IDrawable> plottables = new List<IDrawable>();
        private readonly int width = 800, height = 600;

        /// <summary>Gives the size of the control that owns this plot (set by AvaPlot).</summary>
        internal Func<(int Width, int Height)> SizeSource;

        public Plot() { }

        public Plot(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Axis XAxis { get; } = new Axis();

        /// <summary>Removes the plottables; manual ticks stay until XAxis.AutomaticTickPositions().</summary>
        public void Clear() => plottables.Clear();

        public BarPlot AddBar(double[] values) => Add(new BarPlot(() => values));

        public BarPlot AddBar(float[] values) => Add(new BarPlot(() => Array.ConvertAll(values, v => (double)v)));

        public BarPlot AddBar(int[] values) => Add(new BarPlot(() => Array.ConvertAll(values, v => (double)v)));

        public ScatterPlot AddScatter(double[] xs, double[] ys, Color? color = null, float lineWidth = 1,
            float markerSize = 5, MarkerShape markerShape = MarkerShape.filledCircle)
        {
            // The markerShape argument is dropped here, and every scatter is drawn with filled
            // circles. ScottPlot 4 would draw the shape that was passed.
            return Add(new ScatterPlot(xs, ys, color, lineWidth, markerSize));
        }

        public SignalPlot AddSignal(double[] ys, double sampleRate = 1) => Add(new SignalPlot(ys, sampleRate));

        public void XTicks(double[] positions, string[] labels) => XAxis.SetManualTicks(positions, labels);

        /// <summary>Writes a PNG at the plot's size (for an AvaPlot's plot, the control's size).</summary>
        public void SaveFig(string path)
        {
            var (w, h) = SizeSource?.Invoke() ?? (width, height);
            Build().SavePng(path, w, h);
        }

        internal byte[] RenderPng(int w, int h) => Build().GetImageBytes(w, h, SP5::ScottPlot.ImageFormat.Png);

        private T Add<T>(T plottable) where T : IDrawable
        {
            plottables.Add(plottable);
            return plottable;
        }

        /// <summary>Makes a fresh ScottPlot 5 plot from the current state, reading the data arrays now.</summary>
        private SP5Plot Build()
        {
            var plot = new SP5Plot();
            foreach (var p in plottables)
                p.DrawOn(plot);
            if (XAxis.ManualPositions != null)
                plot.Axes.Bottom.SetTicks(XAxis.ManualPositions, XAxis.ManualLabels);
            return plot;
        }

        internal static SP5::ScottPlot.Color ToSP5(Color c) => new SP5::ScottPlot.Color(c.R, c.G, c.B, c.A);
    }

    internal interface IDrawable
    {
        void DrawOn(SP5Plot plot);
    }

    public static class DataGen
    {
        public static double[] Consecutive(int pointCount) =>
            Enumerable.Range(0, pointCount).Select(i => (double)i).ToArray();

        // One full period over the points, as in ScottPlot 4.
        public static double[] Sin(int pointCount) =>
            Enumerable.Range(0, pointCount).Select(i => Math.Sin(i * Step(pointCount))).ToArray();

        public static double[] Cos(int pointCount) =>
            Enumerable.Range(0, pointCount).Select(i => Math.Cos(i * Step(pointCount))).ToArray();

        public static double[] RandomWalk(int pointCount)
        {
            var rand = new Random(0);
            var data = new double[pointCount];
            for (int i = 1; i < pointCount; i++)
                data[i] = data[i - 1] + (rand.NextDouble() * 2 - 1);
            return data;
        }

        private static double Step(int pointCount) => pointCount > 1 ? 2 * Math.PI / (pointCount - 1) : 0;
    }
}

namespace ScottPlot.Renderable
{
    public class Axis
    {
        internal double[] ManualPositions;
        internal string[] ManualLabels;

        internal void SetManualTicks(double[] positions, string[] labels)
        {
            ManualPositions = positions;
            ManualLabels = labels;
        }

        public void AutomaticTickPositions() => SetManualTicks(null, null);
    }
}

namespace ScottPlot.Plottable
{
    /// <summary>Bars at 0..n-1; the values array is read each time the plot draws.</summary>
    public class BarPlot : IDrawable
    {
        private readonly Func<double[]> values;

        internal BarPlot(Func<double[]> values) => this.values = values;

        public double BarWidth { get; set; } = 0.8;

        public Color FillColor { get; set; } = ColorTranslator.FromHtml("#1f77b4");

        void IDrawable.DrawOn(SP5Plot plot)
        {
            var bars = values().Select((v, i) => new SP5::ScottPlot.Bar
            {
                Position = i,
                Value = v,
                Size = BarWidth,
                FillColor = Plot.ToSP5(FillColor),
            });
            plot.Add.Bars(bars.ToArray());
        }
    }

    public class ScatterPlot : IDrawable
    {
        private readonly double[] xs, ys;
        private readonly Color? color;

        internal ScatterPlot(double[] xs, double[] ys, Color? color, double lineWidth, float markerSize)
        {
            this.xs = xs;
            this.ys = ys;
            this.color = color;
            LineWidth = lineWidth;
            MarkerSize = markerSize;
        }

        public float MarkerSize { get; set; }

        public double LineWidth { get; set; }

        void IDrawable.DrawOn(SP5Plot plot)
        {
            // With no colour given, ScottPlot 5 takes the next colour of its palette, as ScottPlot 4 did.
            var scatter = plot.Add.Scatter(xs, ys, color.HasValue ? Plot.ToSP5(color.Value) : null);
            scatter.LineWidth = (float)LineWidth;
            scatter.MarkerSize = MarkerSize;
            scatter.MarkerShape = SP5::ScottPlot.MarkerShape.FilledCircle;
        }
    }

    public class SignalPlot : IDrawable
    {
        private readonly double[] ys;
        private readonly double sampleRate;

        internal SignalPlot(double[] ys, double sampleRate)
        {
            this.ys = ys;
            this.sampleRate = sampleRate;
        }

        void IDrawable.DrawOn(SP5Plot plot) => plot.Add.Signal(ys, 1 / sampleRate);
    }
}

namespace ScottPlot.Control
{
    public class Configuration
    {
        public bool ScrollWheelZoom = true;
    }
}
