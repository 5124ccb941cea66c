/*
 * This user control fills the combo boxes for a CPAP/APAP settings form, restores a patient's
 * saved choices and reads the current choices back as strings. combofills loads lookup lists from
 * DataContext into the option combos. It also builds the ramp-time and start-pressure lists from
 * the static limits set by setmaxramp and setminpress. fetchDBvalues selects the last settings row
 * saved for patientid and restores each combo from it. getApapCpapvalues collects the selections
 * in a fixed order. Because patientid and both limits are static, every instance of the control
 * shares them, so the limits should be set before the lists are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;


namespace CALRORIX
{
	public partial class ApapCpapModeUC : UserControl
	{
		/// <summary>
		/// Static, so a value set through one instance of the control is seen by every other
		/// instance.
		/// </summary>
		public static int mainmaxramp, patientid;
		public static double mainminpressure;

		public List<MaskConfig> MymaskTypes { get; set; }
		public List<OffnosConfig> OffnumsTypes { get; set; }
		public List<YesNoConfig> YesNoTypes { get; set; }
		public List<TubeDiameter> TubeNames { get; set; }
		public List<string> yesno = new List<string>()
		{
			"ON",
			"OFF"
		};
		public List<string> offnos = new List<string>()
		{
			"OFF",
			"1",
			"2",
			"3"
		};

		/// <summary>
		/// Lookup rows cached from the database; the combos show one text column of each, and a
		/// selection's position in the list is what gets saved.
		/// </summary>
		public List<YesNoConfig> YesNoValues { get; set; }
		public List<OffnosConfig> OffNumsValues { get; set; }
		public List<MaskConfig> MaskNames { get; set; }
		public List<TubeDiameter> DiaValues { get; set; }
		public List<Settings> SettingValues { get; set; }
		public List<SettingsTable> SettingVal { get; set; }

		public ApapCpapModeUC()
		{
			InitializeComponent(true);
		}
		public void getpid(int patid)
		{
			patientid = patid;
		}
		/// <summary>
		/// Each lookup is read in its own short-lived context and materialised with ToList before
		/// disposal. Any exception is swallowed, so a failure partway leaves only the earlier
		/// combos filled.
		/// </summary>
		public void combofills(int pid)
		{
			try
			{
				patientid = pid;
				using (DataContext context = new DataContext())
				{
					YesNoValues = context.YesNoConfig.ToList();
					Console.WriteLine(YesNoValues);
				}
				List<string> yesnolist = YesNoValues.Select(m => m.YesNoType).ToList();
				// The three yes/no combos share one list, so a stored index means the same option
				// in each of them.
				preheatcombo.ItemsSource = yesnolist;
				smartstartcombo.ItemsSource = yesnolist;
				ezstartcombo.ItemsSource = yesnolist;
				using (DataContext context = new DataContext())
				{
					OffNumsValues = context.OffnosConfig.ToList();
					Console.WriteLine(OffNumsValues);
				}
				List<string> offnoslist = OffNumsValues.Select(m => m.OffnosType).ToList();
				HumidityCombo.ItemsSource = offnoslist;
				EPRCombo.ItemsSource = offnoslist;

				using (DataContext context = new DataContext())
				{
					MaskNames = context.MaskConfig.ToList();
					Console.WriteLine(MaskNames);
				}
				List<string> masklist = MaskNames.Select(m => m.MaskType).ToList();
				MaskTypeCombo.ItemsSource = masklist;

				using (DataContext context = new DataContext())
				{
					DiaValues = context.TubeDiameter.ToList();
					Console.WriteLine(DiaValues);
				}
				List<string> Diameterlist = DiaValues.Select(m => m.Diameter).ToList();
				TubeDiameterCombo.ItemsSource = Diameterlist;

				// Multiples of 5 from 0 up to mainmaxramp inclusive: a maximum of 32 gives 0, 5,
				// …, 30, and an unset maximum of 0 gives just 0.
				List<int> rampitems = Enumerable.Range(0, mainmaxramp + 1)
								  .Where(x => x % 5 == 0).ToList();
				Ramptimecombo.ItemsSource = rampitems;

				
				double startValue = 4.0;
				// Steps of 0.5 from 4.0 up to mainminpressure − 1. For 8.0 the count is (8 − 4 −
				// 1) × 2 + 1 = 7, giving 4.0 to 7.0. For 4.4 the count truncates to 0, giving an
				// empty list. For an unset 0 it is −9, so Range throws, the empty catch absorbs
				// it, and the combo keeps its old items.
				List<double> startpressureitems = Enumerable.Range(0, (int)((mainminpressure - startValue - 1) * 2) + 1)
				  .Select(x => startValue + x * 0.5)
				  .ToList();
				StartPressureCombo.ItemsSource = startpressureitems;
			}
			catch { }
		}
		/// <summary>
		/// Rebuilds only the ramp list from the current mainmaxramp, using the same rule as
		/// combofills.
		/// </summary>
		public void ramptimefills(int pid)
		{
			try
			{
				List<int> rampitems = Enumerable.Range(0, mainmaxramp + 1)
								  .Where(x => x % 5 == 0).ToList();
				Ramptimecombo.ItemsSource = rampitems;
			}
			catch { }
		}
		/// <summary>
		/// Rebuilds only the start-pressure list. It is needed after setminpress, because that
		/// method stores the limit without refreshing the combo.
		/// </summary>
		public void startpressurefills(int pid)
		{
			try
			{
				double startValue = 4.0;
				List<double> startpressureitems = Enumerable.Range(0, (int)((mainminpressure - startValue - 1) * 2) + 1)
				  .Select(x => startValue + x * 0.5)
				  .ToList();
				StartPressureCombo.ItemsSource = startpressureitems;
			}
			catch { }
		}
		/// <summary>
		/// Stores the new maximum and refreshes the ramp list straight away, unlike setminpress.
		/// </summary>
		public void setmaxramp(int maxrmp)
		{
			mainmaxramp = maxrmp;
			List<int> rampitems = Enumerable.Range(0, mainmaxramp + 1)
								  .Where(x => x % 5 == 0).ToList();
			Ramptimecombo.ItemsSource = rampitems;
		}
		public void setminpress(double minpress)
		{
			mainminpressure = minpress;
		}
		public void Ramptimecombo_Selected(object sender, SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Runs on the UI thread. When the control sits inside a Window, that window becomes the
		/// owner of the Ok-only message box; otherwise a generic error box is shown with no owner.
		/// </summary>
		private async Task ShowPopupMessage(string message, string title, bool showPatientPopup = false)
		{
			await Dispatcher.UIThread.InvokeAsync(async () =>
			{
				MessageBox msgbox = new MessageBox();

				if (VisualRoot is Window parentWindow)
				{
					var result = await MessageBox.Show(parentWindow, message, title, MessageBox.MessageBoxButtons.Ok);
					parentWindow.Closing += (sender, e) =>
					{
						msgbox.Close();
					};
					if (showPatientPopup)
					{
					}
				}
				else
				{
					var errorResult = MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
				}
			});
		}
		/// <summary>
		/// On success, returns 10 strings in this order: start pressure, ramp time, smart start,
		/// tube diameter, EPR, humidity, preheat, EZ start, a fixed Flex value and mask type. Start
		/// pressure and ramp time are sent as item text; the others are sent as selected indexes.
		/// The first empty combo raises a popup and returns the partial list, so for example a
		/// missing ramp time yields a count of 1, and callers can tell an incomplete list by Count
		/// &lt; 10.
		/// </summary>
		public List<string> getApapCpapvalues()
		{
			List<string> datalist = new List<string>();

			string StartPressure = "";
			if (StartPressureCombo.SelectedItem != null)
			{
				// Access the text of the selected item
				StartPressure = StartPressureCombo.SelectedItem.ToString();
			}
			else
			{
				// The popup is not awaited, so the list is returned while the message is still on
				// screen.
				ShowPopupMessage("Start pressure is missing", "Error");
				return datalist;
			}
			datalist.Add(StartPressure);

			string RampTime = "";
			if (Ramptimecombo.SelectedItem != null)
			{
				// Access the text of the selected item
				RampTime = Ramptimecombo.SelectedItem.ToString();
			}
			else
			{
				ShowPopupMessage("Ramp time is missing","Error");
				return datalist;
			}
			datalist.Add(RampTime);

			string smartstart = "";
			if (smartstartcombo.SelectedItem != null)
			{
				smartstart = smartstartcombo.SelectedIndex.ToString();
			}
			else
			{
				ShowPopupMessage("Smart time is missing.","Error");
				return datalist;
			}
			datalist.Add(smartstart);

			string TubeDiameter = "";
			if (TubeDiameterCombo.SelectedItem != null)
			{
				TubeDiameter = TubeDiameterCombo.SelectedIndex.ToString();
			}
			else
			{
				ShowPopupMessage("Tube Diameter is missing.","Error");
				return datalist;
			}
			datalist.Add(TubeDiameter);

			string EPRvalue = "";
			if (EPRCombo.SelectedItem != null)
			{
				EPRvalue = EPRCombo.SelectedIndex.ToString();
				Console.WriteLine(EPRvalue);
			}
			else
			{
				ShowPopupMessage("EPR is missing.","Error");
				return datalist;
			}
			datalist.Add(EPRvalue);
			string humidityPass = "";
			if (HumidityCombo.SelectedItem != null)
			{
				humidityPass = HumidityCombo.SelectedIndex.ToString();
				Console.WriteLine(humidityPass);
			}
			else
			{
				ShowPopupMessage("Humidity is missing.","Error");
				return datalist;
			}
			datalist.Add(humidityPass);

			string preheatpass = "";
			if (preheatcombo.SelectedItem != null)
			{
				preheatpass = preheatcombo.SelectedIndex.ToString();
			}
			else
			{
				ShowPopupMessage("Preheat is missing.","Error");
				return datalist;
			}
			datalist.Add(preheatpass);

			string ezstart = "";
			if (ezstartcombo.SelectedItem != null)
			{
				ezstart = ezstartcombo.SelectedIndex.ToString();
			}
			else
			{
				ShowPopupMessage("ezs start is missing.","Error");
				return datalist;
			}
			datalist.Add(ezstart);

			// Flex has no combo and is always "0"; it keeps the later mask type at position 9.
			string Flex = "0";
			datalist.Add(Flex);

			string Masktype = "";
			if (MaskTypeCombo.SelectedItem != null)
			{
				Masktype = MaskTypeCombo.SelectedIndex.ToString();
			}
			else
			{
				ShowPopupMessage("Mask Type is missing.","Error");
				return datalist;
			}
			datalist.Add(Masktype);
			return datalist;
		}

		/// <summary>
		/// Reads every SettingsTable row and keeps the last one, in query order, whose PatientId
		/// matches. If no row matches, every combo stays as it was. Errors are written to the
		/// console and not shown to the user.
		/// </summary>
		public void fetchDBvalues()
		{
			try
			{
				int targetPatientId = patientid; 
				using (DataContext context = new DataContext())
				{
					SettingVal = context.SettingsTable.ToList();
					Console.WriteLine(SettingVal);
					SettingsTable latestAddedRow = SettingVal
						.LastOrDefault(row => row.PatientId == targetPatientId);
					Console.WriteLine(latestAddedRow);
					if (latestAddedRow != null)
					{
						//Tube diameter
						using (DataContext context1 = new DataContext())
						{
							TubeNames = context1.TubeDiameter.ToList();
							Console.WriteLine(TubeNames);
						}
						List<string> TubeDiameterlist = TubeNames.Select(m => m.Diameter).ToList();
						TubeDiameterCombo.ItemsSource = TubeDiameterlist;
						// Stored values are list positions, the same indexes getApapCpapvalues
						// saves, so reordering a lookup table changes what a saved row means.
						TubeDiameterCombo.SelectedIndex = (int)latestAddedRow.TubeDiameter;

						//start pressure
						StartPressureCombo.SelectedItem =(double)latestAddedRow.StartPressure;

						//Ramptime
						Ramptimecombo.SelectedItem = latestAddedRow.RampTime;

						//smartstart
						using (DataContext context1 = new DataContext())
						{
							YesNoTypes = context1.YesNoConfig.ToList();
							Console.WriteLine(YesNoTypes);
						}
						List<string> yesnolist = YesNoTypes.Select(m => m.YesNoType).ToList();
						smartstartcombo.ItemsSource = yesnolist;
						// Smart start, EZ start and preheat all index into the same yes/no list
						// loaded here.
						smartstartcombo.SelectedIndex = (int)latestAddedRow.SmartStart;
						
						//ezstart
						ezstartcombo.ItemsSource = yesnolist;
						ezstartcombo.SelectedIndex = (int)latestAddedRow.EZStart;

						//preheat
						preheatcombo.ItemsSource = yesnolist;
						preheatcombo.SelectedIndex = (int)latestAddedRow.Preheat;

						//humidity
						using (DataContext context1 = new DataContext())
						{
							OffnumsTypes = context1.OffnosConfig.ToList();
							Console.WriteLine(OffnumsTypes);
						}
						List<string> offnoslist = OffnumsTypes.Select(m => m.OffnosType).ToList();
						HumidityCombo.ItemsSource = offnoslist;
						// Humidity and EPR share the OFF/number list, so a stored 0 selects its
						// first entry in both.
						HumidityCombo.SelectedIndex = (int)latestAddedRow.Humidity;
						//EPR
						EPRCombo.ItemsSource = offnoslist;
						EPRCombo.SelectedIndex = (int)latestAddedRow.EPR;

						//mask type
						using (DataContext context1 = new DataContext())
						{
							MymaskTypes = context1.MaskConfig.ToList();
							Console.WriteLine(MymaskTypes);
						}
						List<string> masktypelist = MymaskTypes.Select(m => m.MaskType).ToList();
						MaskTypeCombo.ItemsSource = masktypelist;
						MaskTypeCombo.SelectedIndex = (int)(latestAddedRow.MaskType);
						
					}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}
	}
}
