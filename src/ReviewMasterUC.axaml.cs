/*
 * Shows one of three review pages (statistics, summary charts, trend charts) in panelreview and
 * drives them from a period combo and two date pickers. The parameterless constructor fills the
 * combo from the database and then shows the statistics page. The buttons set page flags and the
 * date pickers read them. The period combo instead checks which child is in the panel. Picked
 * dates are kept in selectedStartDate and selectedEndDate, and the static patientId set by
 * tagHeader is passed with them into the summary and trend views and the statistics filters.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CALRORIX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CALRORIX;

public partial class ReviewMasterUC : UserControl
{
    /// <summary>
    /// Filled by PeriodCombobox_items; the combo shows only each entry's PeriodType text.
    /// </summary>
    public List<Period> PeriodList { get; set; }

    /// <summary>
    /// Each page is created once per control and re-added when its page is shown again, so a page
    /// keeps its own state between switches.
    /// </summary>
    ReviewStatisticsUC stat = new ReviewStatisticsUC();
    ReviewSummaryUC summary = new ReviewSummaryUC();
    ReviewTrendCharts trend = new ReviewTrendCharts();

    /// <summary>
    /// Each button handler sets exactly one flag to true; statistics starts true because the
    /// constructor shows that page. The date pickers use the flags, not the panel contents, to
    /// choose which page to refresh.
    /// </summary>
    public bool isStatisticsActive = true;
    private bool isSummaryActive = false;
    private bool isTrendChartActive = false;


    private MessageBroker _messageBroker;
    private IDisposable _subscription;


    /// <summary>
    /// Builds the XAML and stores the broker only; unlike the parameterless constructor it does not
    /// fill the period combo or show the statistics page.
    /// </summary>
    public ReviewMasterUC(MessageBroker messageBroker)
    {
        InitializeComponent();
        _messageBroker = messageBroker;
    }
    private int _myValue;

    public int MyValue
    {
        get { return _myValue; }
        set { RaiseAndSetIfChanged(ref _myValue, value); }
    }

    private void RaiseAndSetIfChanged(ref int myValue, int value)
    {
    }

    /// <summary>
    /// Static, so every instance shares it; it stays 0 until tagHeader runs and is passed to every
    /// summary and trend chart call.
    /// </summary>
    public static int patientId = 0;

    /// <summary>
    /// The combo is filled before initialread adds the statistics page, and DataContext = this lets
    /// the XAML bindings resolve against this control's members.
    /// </summary>
    public ReviewMasterUC()
    {
        InitializeComponent();
        PeriodCombobox_items();
        initialread();
        DataContext = this;



    }
    /// <summary>
    /// Both stay DateTime.MinValue until a picker sets them, and the update methods treat MinValue
    /// as "no date chosen".
    /// </summary>
    DateTime selectedStartDate;
    DateTime selectedEndDate;
    DateTime selectedDate;
    DateTime startDate;
    string startdate, enddate;

    /// <summary>
    /// Either branch ends with stat as the panel's only child; the else branch runs whenever the
    /// panel is empty, since Count &gt;= 0 always holds.
    /// </summary>
    public void initialread()
    {
        // The panel is treated as holding one page at index 0, so only that child is removed
        // before the new one is added.
        if (panelreview.Children.Count != 0)
        {
            panelreview.Children.Remove(panelreview.Children[0]);
            panelreview.IsVisible = true;
            panelreview.Children.Add(stat);
            panelreview.BringIntoView();

        }
        else if (panelreview.Children.Count >= 0)
        {
            panelreview.IsVisible = true;
            panelreview.Children.Add(stat);
            panelreview.BringIntoView();
        }
    }



    #region SummaryChart Update 

    /// <summary>
    /// Shows the full set of range controls, swaps the shared summary page into the panel and
    /// redraws its six charts.
    /// </summary>
    private void UpdateSummaryChart()
    {
        PeriodCombo.IsVisible = true;
        StartDatepicker.IsVisible = true;
        EndDatepicker.IsVisible = true;
        prdlbl.IsVisible = true;
        endlbl.IsVisible = true;
        strtlbl.Content = "Period";
        brdlb.IsVisible = true;
        brdlb1.IsVisible = true;
        if (panelreview.Children.Count != 0)
        {
            panelreview.Children.Remove(panelreview.Children[0]);

        }
        panelreview.IsVisible = true;
        panelreview.Children.Add(summary);
        panelreview.BringIntoView();
        // Unless both dates are picked, all six charts get the full range from DateTime.MinValue
        // to DateTime.MaxValue.
        if (selectedStartDate != DateTime.MinValue && selectedEndDate != DateTime.MinValue)
        {
            summary.CreateBarChart1(patientId, selectedStartDate, selectedEndDate);
            summary.CreateBarChart2(patientId, selectedStartDate, selectedEndDate);
            summary.CreateBarChart3(patientId, selectedStartDate, selectedEndDate);
            summary.CreateBarChart4(patientId, selectedStartDate, selectedEndDate);
            summary.CreateBarChart5(patientId, selectedStartDate, selectedEndDate);
            summary.CreateBarChart6(patientId, selectedStartDate, selectedEndDate);
        }
        else
        {
            summary.CreateBarChart1(patientId, DateTime.MinValue, DateTime.MaxValue);
            summary.CreateBarChart2(patientId, DateTime.MinValue, DateTime.MaxValue);
            summary.CreateBarChart3(patientId, DateTime.MinValue, DateTime.MaxValue);
            summary.CreateBarChart4(patientId, DateTime.MinValue, DateTime.MaxValue);
            summary.CreateBarChart5(patientId, DateTime.MinValue, DateTime.MaxValue);
            summary.CreateBarChart6(patientId, DateTime.MinValue, DateTime.MaxValue);
        }
    }
    #endregion

    #region Trend chart updation
    /// <summary>
    /// The trend page uses a single date, so only the start picker stays visible and its label
    /// reads "Date".
    /// </summary>
    private void UpdatetrendChart()
    {
        PeriodCombo.IsVisible = false;
        StartDatepicker.IsVisible = true;
        EndDatepicker.IsVisible = false;
        prdlbl.IsVisible = false;
        endlbl.IsVisible = false;
        strtlbl.Content = "     Date ";
        brdlb.IsVisible = false;
        brdlb1.IsVisible = false;
        if (panelreview.Children.Count != 0)
        {
            panelreview.Children.Remove(panelreview.Children[0]);
        }
        panelreview.IsVisible = true;
        panelreview.Children.Add(trend);
        panelreview.BringIntoView();
        // Both branches pass selectedStartDate, so before any pick the graphs receive
        // DateTime.MinValue.
        if (selectedStartDate != DateTime.MinValue)
        {
            trend.graph1(patientId, selectedStartDate);
            trend.graph2(patientId, selectedStartDate);
            trend.graph3(patientId, selectedStartDate);
            trend.graph4(patientId, selectedStartDate);
            trend.graph5(patientId, selectedStartDate);
        }
        else
        {
            trend.graph1(patientId, selectedStartDate);
            trend.graph2(patientId, selectedStartDate);
            trend.graph3(patientId, selectedStartDate);
            trend.graph4(patientId, selectedStartDate);
            trend.graph5(patientId, selectedStartDate);
        }

    }
    #endregion


    #region Button Functionality
    /// <summary>
    /// Flags are set before UpdateButtonStates reads them, and the page is redrawn last.
    /// </summary>
    public void StatisticsBtn_Click(object sender, RoutedEventArgs e)
    {
        isStatisticsActive = true;
        isSummaryActive = false;
        isTrendChartActive = false;
        UpdateButtonStates();
        UpdateStatisticsPage();

    }

    private void UpdateStatisticsPage()
    {
        // Update the content for the Statistics page based on the selected time period
        PeriodCombo.IsVisible = true;
        StartDatepicker.IsVisible = true;
        EndDatepicker.IsVisible = true;
        PeriodCombo.IsVisible = true;
        prdlbl.IsVisible = true;
        endlbl.IsVisible = true;
        strtlbl.Content = "Period";
        brdlb.IsVisible = true;
        brdlb1.IsVisible = true;
        // The string forms use the current culture's date format; with no pick they describe
        // DateTime.MinValue.
        startdate = selectedStartDate.ToString();
        enddate = selectedEndDate.ToString();
        // Dates reach stat only once a start date is picked; if no end date has been picked yet,
        // enddate still describes MinValue.
        if (selectedStartDate != DateTime.MinValue)
        {
            stat.StartdateSelection(startdate, enddate);
            stat.EnddateSelection(startdate, enddate);
        }

        if (panelreview.Children.Count != 0)
        {
            // If the statistics page is already shown it is left in place, so only the date calls
            // above refresh it.
            if (panelreview.Children[0] is not ReviewStatisticsUC)
            {
                panelreview.Children.Remove(panelreview.Children[0]);
                panelreview.IsVisible = true;
                panelreview.Children.Add(stat);
                panelreview.BringIntoView();
            }
        }
        else
        {
            panelreview.IsVisible = true;
            panelreview.Children.Add(stat);
            panelreview.BringIntoView();
        }

    }
    public void SummaryBtn_Click(object sender, RoutedEventArgs e)
    {
        var summary = new ReviewSummaryUC();

        // Same sequence as the statistics button: exactly one flag true, then button styling, then
        // the page.
        isStatisticsActive = false;
        isSummaryActive = true;
        isTrendChartActive = false;
        UpdateButtonStates();
        UpdateSummaryChart();

    }

    public void trendChartBtn_Click(object sender, RoutedEventArgs e)
    {
        isStatisticsActive = false;
        isSummaryActive = false;
        isTrendChartActive = true;
        UpdateButtonStates();
        UpdatetrendChart();
    }
    #endregion

    #region Update button state

    /// <summary>
    /// Checked state and background both follow the three flags, so the active page's button is
    /// light blue and the others white.
    /// </summary>
    public void UpdateButtonStates()
    {
        // Set IsChecked based on the current page state
        StatisticsBtn.IsChecked = isStatisticsActive;
        SummaryBtn.IsChecked = isSummaryActive;
        TrendChartBtn.IsChecked = isTrendChartActive;

        // Set background color based on the current page state
        StatisticsBtn.Background = isStatisticsActive ? new SolidColorBrush(Colors.LightBlue) : new SolidColorBrush(Colors.White);
        SummaryBtn.Background = isSummaryActive ? new SolidColorBrush(Colors.LightBlue) : new SolidColorBrush(Colors.White);
        TrendChartBtn.Background = isTrendChartActive ? new SolidColorBrush(Colors.LightBlue) : new SolidColorBrush(Colors.White);
    }
    #endregion
    #region Patient Summary


    //UC To Display the pt details in  the header panel
    public void tagHeader(int pId)
    {
        // Updating the static id changes which patient all later chart calls use. Each call adds
        // another header to TagGrid and leaves existing children in place.
        patientId = pId;

        PatientTagHeaderUC tagHeaderUc = new PatientTagHeaderUC();

        tagHeaderUc.Read(pId);

        TagGrid.Children.Add(tagHeaderUc);

    }
    #endregion

    #region Period Combobox

    /// <summary>
    /// On any exception the error is written to the console and the combo is left without items.
    /// </summary>
    private void PeriodCombobox_items()
    {
        try
        {
            using (var context = new DataContext())
            {
                PeriodList = context.Period.ToList();

                Console.WriteLine(PeriodList);
            }

            // Runs after the context is disposed, working on the list already materialised by
            // ToList.
            List<string> periodTypes = PeriodList.Select(m => m.PeriodType).ToList();
            PeriodCombo.ItemsSource = periodTypes;

            // Set the default selected index if needed
            PeriodCombo.SelectedIndex = 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }
    /// <summary>
    /// Items are expected as "&lt;number&gt; &lt;unit&gt;". For example, "7 day" on 10 March gives
    /// 3 March, which is passed to stat.filterPeriod. "Custom" skips filtering and only refreshes.
    /// Unknown units filter nothing but still refresh.
    /// </summary>
    public void PeriodCombo_Selected(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // Clearing the picker text does not reset selectedStartDate or selectedEndDate, which
            // keep their last picked values.
            StartDatepicker.Text = "";
            EndDatepicker.Text = "";
            // Get the selected period's string and number value from the ComboBox
            string? p = PeriodCombo.SelectedItem?.ToString();

            Console.WriteLine(p);
            if (p != "Custom")
            {
                // With no selection, p is null and Split throws; an item without a space makes
                // parts[1] throw. Both are caught and logged, and RefreshUI is skipped.
                string[] parts = p.Split(' ');
                string number = parts[0];
                string periodType = parts[1];

                switch (periodType)
                {
                    case "day":
                        DateTime Y = DateTime.Today;
                        var z = Y.AddDays(-int.Parse(number));
                        stat.filterPeriod(z);


                        break;
                    case "month":
                        DateTime A = DateTime.Today;
                        var B = A.AddMonths(-int.Parse(number));
                        stat.filterPeriod(B);
                        break;
                    case "year":
                        DateTime C = DateTime.Today;
                        var D = C.AddYears(-int.Parse(number));
                        stat.filterPeriod(D);
                        break;
                }
                // When the trend page is shown, this branch swaps the summary page in. A
                // non-Custom pick refreshes here and again in RefreshUI.
                if (panelreview.Children.Count > 0 && panelreview.Children[0] is ReviewStatisticsUC)
                {
                    UpdateStatisticsPage();
                }
                else
                {
                    UpdateSummaryChart();
                }
            }
            RefreshUI();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }

    }
    /// <summary>
    /// Chooses by panel content rather than by the flags: anything other than the statistics page,
    /// including the trend page, leads to UpdateSummaryChart.
    /// </summary>
    private void RefreshUI()
    {
        if (panelreview.Children.Count > 0 && panelreview.Children[0] is ReviewStatisticsUC)
        {
            UpdateStatisticsPage();
        }
        else
        {
            UpdateSummaryChart();
        }
    }

    #endregion


    //To Select the Startdate in the datepicker and the DatapGrid ui changes accordingly

    public void StartDatepicker_Select(object sender, SelectionChangedEventArgs args)
    {

        // Stores the picked start date and redraws whichever page the flags mark active.
        try
        {
            // Choosing a date puts the period combo back on its first entry, without running the
            // combo's handler, which would clear the pickers and refresh another page.
            PeriodCombo.SelectionChanged -= PeriodCombo_Selected;
            PeriodCombo.SelectedIndex = 0;
            PeriodCombo.SelectionChanged += PeriodCombo_Selected;
            string? st = StartDatepicker.Text;
            string? en = EndDatepicker.Text;
            Console.WriteLine(st + " " + en);
            // A cleared picker has no SelectedDate, so the stored date keeps its previous value
            // and nothing is redrawn.
            if (StartDatepicker.SelectedDate.HasValue)
            {
                selectedStartDate = StartDatepicker.SelectedDate.Value;
                if (isStatisticsActive)
                {
                    UpdateStatisticsPage();
                }
                else if (isTrendChartActive)
                {
                    UpdatetrendChart();
                }
                else if (isSummaryActive)
                {
                    UpdateSummaryChart();
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

    }
    /// <summary>
    /// Mirrors the start picker handler for the end date; on the trend page the end date is not
    /// used by the graphs, but the page is still redrawn.
    /// </summary>
    public void EndDatepicker_Select(object sender, SelectionChangedEventArgs args)
    {
        try
        {
            // Detached for the same reason as in the start picker handler, so resetting the index
            // does not clear the pickers.
            PeriodCombo.SelectionChanged -= PeriodCombo_Selected;
            PeriodCombo.SelectedIndex = 0;
            PeriodCombo.SelectionChanged += PeriodCombo_Selected;
            string? st = StartDatepicker.Text;
            string? en = EndDatepicker.Text;
            Console.WriteLine(st + " " + en);
            if (EndDatepicker.SelectedDate.HasValue)
            {
                selectedEndDate = EndDatepicker.SelectedDate.Value;
                if (isStatisticsActive)
                {
                    UpdateStatisticsPage();
                }
                else if (isTrendChartActive)
                {
                    UpdatetrendChart();
                }
                else if (isSummaryActive)
                {
                    UpdateSummaryChart();
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

    }

}
