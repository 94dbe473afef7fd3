/*
 * Edits an ordered list of strings held in the Data property, which the list box in the markup
 * shows through a binding. Each button handler works on Data only when it is an NMList<String> and
 * does nothing otherwise, so other sequences are shown but cannot be edited. Assigning a new Data
 * value raises the bubbling DataChanged routed event with the old and new lists.
 */
namespace MineTro.GUI
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using MineTro.Utils.Collections.Generic;

	/// <summary>
	/// Interaction logic for EditableStringListBox.xaml
	/// </summary>
	public partial class EditableStringListBox : UserControl
	{
		#region Data field

		/// <summary>
		/// The default is null, and each change of value calls OnDataChanged, which raises
		/// DataChanged.
		/// </summary>
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
				"Data",
				typeof(System.Collections.IEnumerable),
				typeof(EditableStringListBox),
				new PropertyMetadata(null, OnDataChanged));

		public System.Collections.IEnumerable Data
		{
			get { return (System.Collections.IEnumerable)GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		#endregion

		#region DataChanged event

		/// <summary>
		/// The static callback forwards to the virtual instance method, so subclasses can override
		/// how the change is reported.
		/// </summary>
		private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EditableStringListBox control = (EditableStringListBox)d;
			control.OnDataChanged((System.Collections.IEnumerable)e.OldValue, (System.Collections.IEnumerable)e.NewValue);
		}


		public static readonly RoutedEvent DataChangedEvent =
				EventManager.RegisterRoutedEvent("DataChangedEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<System.Collections.IEnumerable>), typeof(EditableStringListBox));

		public event RoutedPropertyChangedEventHandler<System.Collections.IEnumerable> DataChanged
		{
			add { AddHandler(DataChangedEvent, value); }
			remove { RemoveHandler(DataChangedEvent, value); }
		}

		protected virtual void OnDataChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
		{
			RoutedPropertyChangedEventArgs<System.Collections.IEnumerable> args = new RoutedPropertyChangedEventArgs<System.Collections.IEnumerable>(oldValue, newValue);
			args.RoutedEvent = EditableStringListBox.DataChangedEvent;
			RaiseEvent(args);
		}

		#endregion

		public EditableStringListBox()
		{
			InitializeComponent();
		}

		private void buttonUp_Click(object sender, RoutedEventArgs e)
		{
			NMList<String> source = this.Data as NMList<String>;
			if (source == null)
				return;

			int index = this.listBoxData.SelectedIndex;
			// The check index > 0 already rules out -1. Arguments run left to right, so with entry
			// 2 selected this calls MoveElement(2, 1) and then selects index 1, keeping the moved
			// entry selected.
			if (index != -1 && index > 0)
			{
				source.MoveElement(index, --index);
				this.listBoxData.SelectedIndex = index;
			}
		}

		private void buttonDown_Click(object sender, RoutedEventArgs e)
		{
			NMList<String> source = this.Data as NMList<String>;
			if (source == null)
				return;

			int index = this.listBoxData.SelectedIndex;
			// The bound Count - 1 stops the last entry from moving. With three entries, index 2
			// does nothing.
			if (index != -1 && index < source.Count - 1)
			{
				source.MoveElement(index, ++index);
				this.listBoxData.SelectedIndex = index;
			}
		}

		private void buttonAdd_Click(object sender, RoutedEventArgs e)
		{
			NMList<String> source = this.Data as NMList<String>;
			if (source == null)
				return;
			// The text is added as typed, even when it is empty or a duplicate, and the box is not
			// cleared.
			source.Add(this.textBoxEdit.Text);
		}


		private void buttonRemove_Click(object sender, RoutedEventArgs e)
		{
			NMList<String> source = this.Data as NMList<String>;
			if (source == null)
				return;

			int index = this.listBoxData.SelectedIndex;
			if (index != -1)
			{
				source.RemoveAt(index);
			}
		}
	}
}
