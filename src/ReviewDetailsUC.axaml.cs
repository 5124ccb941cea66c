/*
 * Builds three ScottPlot charts when the control is created. One scatter of sine and cosine is
 * saved as a PNG, one random-walk signal plot stays in memory, and a squares scatter is drawn on
 * the AvaPlot3 control.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CALRORIX;

public partial class ReviewDetailsUC : UserControl
{
    public ReviewDetailsUC()
    {
        InitializeComponent();
        // InitializeComponent must run first so graph3 can find AvaPlot3 by name.
        this.graph1();
        this.graph2();
        this.graph3();
    }

    public void graph1()
    {
        var plt=new ScottPlot.Plot(10,1);
        double[] xs = ScottPlot.DataGen.Consecutive(2);
        double[] ys1 = ScottPlot.DataGen.Sin(2);
        double[] ys2 = ScottPlot.DataGen.Cos(2);
        plt.AddScatter(xs, ys1, markerSize: 5f);
        plt.AddScatter(xs, ys2, markerSize: 5f);
        // The relative path resolves against the process's working directory.
        plt.SaveFig("quickstart_scatter.png");
    }
    public void graph2()
    {
        // generate some random data
        var plt = new ScottPlot.Plot(600,400);
        double[] values1 = ScottPlot.DataGen.RandomWalk(1_000_000);
        // At 48000 samples per second the million points span about 20.8 seconds on the x axis.
        plt.AddSignal(values1, 48000);

    }
    public void graph3()
    {
        double[] scoresX = { 1, 2, 3, 4, 5 };
        double[] scoresY = { 1, 4, 9, 16, 25 };
        
        var avaPlot3 = this.Find<ScottPlot.Avalonia.AvaPlot>("AvaPlot3");
        avaPlot3.Plot.AddScatter(scoresX, scoresY, markerSize: 5);
        // Added data is not drawn until Refresh is called.
        avaPlot3.Refresh();
        
    }
}
