/*
 * Edits the working hours, rate type and availability mode of one NMResource assigned through a
 * dependency property. Assigning a resource raises the bubbling NMResourceChanged event and
 * enables the control only when a resource is present. It then loads the time editors and radio
 * buttons from that resource while isUpdating is set, and the change handlers check this flag so
 * the load doesn't write back into the resource. Outside a load, each handler writes the user's
 * edit straight into the resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MineTro.Data;

namespace MineTro.GUI
{
	public partial class WpfResourceDetail
	{
		/// <summary>
		/// The static callback forwards to the instance method OnNMResourceChanged; the default is
		/// null, so it doesn't run until a resource is first assigned.
		/// </summary>
		public static readonly DependencyProperty NMResourceProperty =
			DependencyProperty.Register("NMResource", typeof(NMResource), typeof(WpfResourceDetail),
				new PropertyMetadata(null, OnNMResourceChanged));

		public static readonly RoutedEvent NMResourceChangedEvent = EventManager.RegisterRoutedEvent(
			"NMResourceChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<NMResource>), typeof(WpfResourceDetail));

		public WpfResourceDetail()
		{
			InitializeComponent();
			DataContext = this;
			// The editors start empty because no change callback runs for the default null.
			timeEditorFinish.NullableValue = null;
			timeEditorStart.NullableValue = null;
		}

		public NMResource NMResource
		{
			get
			{
				return (NMResource)GetValue(NMResourceProperty);
			}
			set
			{
				SetValue(NMResourceProperty, value);
			}
		}

		private static void OnNMResourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var object3D = (WpfResourceDetail)d;
			object3D.OnNMResourceChanged((NMResource)e.OldValue, (NMResource)e.NewValue);
		}

		public event RoutedPropertyChangedEventHandler<NMResource> NMResourceChanged
		{
			add
			{
				AddHandler(NMResourceChangedEvent, value);
			}
			remove
			{
				RemoveHandler(NMResourceChangedEvent, value);
			}
		}

		protected virtual void OnNMResourceChanged(NMResource oldValue, NMResource newValue)
		{
			RoutedPropertyChangedEventArgs<NMResource> args = new RoutedPropertyChangedEventArgs<NMResource>(oldValue, newValue);
			args.RoutedEvent = NMResourceChangedEvent;
			RaiseEvent(args);

			// With no resource the whole control is disabled, and the editors receive the null
			// times.
			IsEnabled = newValue != null;

			isUpdating = true;
			try
			{
				timeEditorStart.NullableValue = WorkingStart;
				timeEditorFinish.NullableValue = WorkingFinish;

				ReloadRadioButtons();
			}
			finally
			{
				isUpdating = false;
			}
		}

		private void ReloadRadioButtons()
		{
			if(NMResource == null)
				return;

			// Mirrors the stored values: DaysPerWeekAvailable 5 selects the number-of-days button,
			// while 0 or below selects specific days.
			radioButtonHourly.IsChecked = NMResource.HourlyRate;
			radioButtonPerUse.IsChecked = !NMResource.HourlyRate;

			radioButtonAvailableNumberOfDays.IsChecked = NMResource.DaysPerWeekAvailable > 0;
			radioButtonAvailableSpecificDays.IsChecked = NMResource.DaysPerWeekAvailable <= 0;
		}

		bool isUpdating = false;

		public DateTime? WorkingStart
		{
			get
			{
				if(NMResource != null)
				{
					DateTime n = DateTime.Now;
					// Only hour and minute come from the resource; today's date and zero seconds
					// fill the rest, so hour 8 and minute 30 become today at 08:30:00.
					return new DateTime(n.Year,n.Month,n.Day,NMResource.WorkingHourStart, NMResource.WorkingMinuteStart, 0);
				}

				return null;
			}
		}


		public DateTime? WorkingFinish
		{
			get
			{
				if(NMResource != null)
				{
					DateTime n = DateTime.Now;
					return new DateTime(n.Year, n.Month, n.Day, NMResource.WorkingHourFinish, NMResource.WorkingMinuteFinish, 0);
				}

				return null;
			}
		}

		private void timeEditorStart_ValueChanged(object sender, EventArgs e)
		{
			if(isUpdating)
				return;

			// An emptied editor leaves the stored time unchanged.
			if(NMResource != null && !timeEditorStart.IsNull)
			{
				NMResource.WorkingHourStart = timeEditorStart.Value.Hour;
				NMResource.WorkingMinuteStart = timeEditorStart.Value.Minute;
			}
		}

		private void timeEditorFinish_ValueChanged(object sender, EventArgs e)
		{
			if(isUpdating)
				return;

			if(NMResource != null && !timeEditorFinish.IsNull)
			{
				NMResource.WorkingHourFinish = timeEditorFinish.Value.Hour;
				NMResource.WorkingMinuteFinish = timeEditorFinish.Value.Minute;
			}
		}

		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
			if(NMResource == null || isUpdating)
				return;

			// Sets HourlyRate true, then re-syncs both rate buttons from the stored value.
			NMResource.HourlyRate = true;

			ReloadRadioButtons();
		}

		private void RadioButton_Unchecked(object sender, RoutedEventArgs e)
		{
			if(NMResource == null || isUpdating)
				return;

			NMResource.HourlyRate = false;

			ReloadRadioButtons();
		}

		private void radioButtonAvailableNumberOfDays_Checked(object sender, RoutedEventArgs e)
		{
			if(NMResource == null || isUpdating) return;
			if(!radioButtonAvailableNumberOfDays.IsChecked.HasValue) return;

			// Choosing a number of days clears all seven specific-day flags and unchecks the other
			// mode.
			NMResource.AvailableOnSaturday = NMResource.AvailableOnSunday =
			NMResource.AvailableOnMonday = NMResource.AvailableOnTuesday =
			NMResource.AvailableOnWednesday =
			NMResource.AvailableOnThursday =
			NMResource.AvailableOnFriday = false;

			radioButtonAvailableSpecificDays.IsChecked = false;
		}

		private void radioButtonAvailableNumberOfDays_Unchecked(object sender, RoutedEventArgs e)
		{
			if(NMResource == null || isUpdating) return;
			// Leaving number-of-days mode zeroes the count, which ReloadRadioButtons reads as
			// specific-days mode, and checks that button.
			NMResource.DaysPerWeekAvailable = 0;
			radioButtonAvailableSpecificDays.IsChecked = true;
		}

		private void radioButtonAvailableSpecificDays_Checked(object sender, RoutedEventArgs e)
		{
			if(NMResource == null || isUpdating)
				return;
			// The two availability buttons are kept mutually exclusive by hand, in both
			// directions.
			radioButtonAvailableNumberOfDays.IsChecked = false;
		}

		private void radioButtonAvailableSpecificDays_Unchecked(object sender, RoutedEventArgs e)
		{
			if(NMResource == null || isUpdating)
				return;
			radioButtonAvailableNumberOfDays.IsChecked = true;
		}
	}
}
