/*
 * A WPF control for editing the list of outline numbering formats that apply to the children of
 * the selected topic. Its DataContext is the ChildrenOutlineNumberingStyle of the first selected
 * node that is neither a boundary nor a shape, and it is refreshed whenever that selection
 * changes. Button handlers add, remove or clear formats inside undo groups, and the text handlers
 * write prefix and suffix edits straight into the format. SetApplicationContext must run before
 * any handler that reads the selection. A multi-value converter builds a sample label for each
 * format.
 */
#region

using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using MineTro.Data;
using MineTro.Data.Styles.NumberingSequence;
using MineTro.Extensibility;
using MineTro.Extensibility.ObjectModel;
using MineTro.Properties;
using MineTro.Utils;
using MineTro.Wpf.Controls;
using System;
using System.Windows.Data;
using System.Linq;

#endregion

namespace MineTro.Gui.Panels
{
	/// <summary>
	/// Interaction logic for NumberingFormatControl.xaml
	/// </summary>
	public partial class NumberingFormatControl : UserControl
	{
        #region Fields

        /// <summary>
        /// Assigned by SetApplicationContext; AddButton_Click and UpdateFormatView read its
        /// Selection, so they depend on it being set first.
        /// </summary>
        private IApplicationContext _applicationContext;

        #endregion
        #region Constructors

        public NumberingFormatControl()
		{
			InitializeComponent();
		}

        #endregion

        #region Methods

        private void AddButton_Click( object sender, RoutedEventArgs e )
        {
            ChildrenOutlineNumberingStyle formatCollection 
                = this.DataContext as ChildrenOutlineNumberingStyle;

            if( formatCollection == null )
                return;

            // One undo group, keyed to the first eligible selected topic node, covers creating and
            // appending the format, so a single undo reverts the whole add.
            using (var undoGroup = UndoManager.BeginGroup( _applicationContext.Selection.SelectedTopicNodes.Where( t => !t.IsBoundary && !t.IsShape ).First( ) as TopicNode ) )
            {
                var format = formatCollection.CreateFormatObject(  );
                // A new format starts on the default sequence, referenced by its name.
                format.Style = SequenceProvider.Instance.DefaultSequence.Name;
                formatCollection.FormatArray.Add( format );

                // Selecting the new format in the preview list brings it into focus for editing.
                this.previewListBox.SelectedItem = format;
            }
        }

        private void InfoTextBox_GotFocus( object sender, RoutedEventArgs e )
        {
            FrameworkElement fe = sender as FrameworkElement;
            // Keeps the edit list's selection on the format whose box is being typed into.
            editListBox.SelectedItem = fe.DataContext;
        }

        internal void SetApplicationContext( IApplicationContext context )
        {
            // Passing the current context again is a no-op, so the handler is never subscribed
            // twice.
            if( _applicationContext == context )
                return;

            // Detach from the old selection so it stops refreshing this control.
            if( _applicationContext != null )
                _applicationContext.Selection.SelectedTopicNodesChanged -= Selection_SelectedTopicNodesChanged;

            _applicationContext = context;

            _applicationContext.Selection.SelectedTopicNodesChanged += Selection_SelectedTopicNodesChanged;

            // Refresh now so the view matches the selection without waiting for a change event.
            UpdateFormatView();
        }

        private void Selection_SelectedTopicNodesChanged( object sender, System.EventArgs e )
        {
            UpdateFormatView();
        }

        private void UpdateFormatView()
        {
            var selectedNodes = _applicationContext.Selection.SelectedTopicNodes.Where(t => !t.IsBoundary && !t.IsShape);
            // With two eligible nodes selected, the control stays enabled but the format panel is
            // disabled, while DataContext still comes from the first node.
            this.numberingFormatPanel.IsEnabled = selectedNodes.Count() == 1;
            this.IsEnabled = selectedNodes.Count() > 0;

            // With no eligible node, the previous DataContext is left in place.
            if( selectedNodes.Count(  ) == 0 )
                return;

            TopicNode tn
                = selectedNodes.First( ) as TopicNode;

            this.DataContext = tn.View.TopicNodeStyle.ChildrenOutlineNumberingStyle;
        }

        /// <summary>
        /// Walks the tree depth-first and appends radio buttons in child order. A GroupBox's
        /// content is cast to Panel, so it must be one.
        /// </summary>
        private void CollectChildControls(Panel container, List<RadioButton> childCollection)
	    {
	        foreach( var child in container.Children )
	        {
	            Panel childAsPanel = child as Panel;

	            if( childAsPanel != null )
                    CollectChildControls( childAsPanel, childCollection );

                GroupBox childAsGroupBox = child as GroupBox;

                if (childAsGroupBox != null)
                    CollectChildControls((Panel) childAsGroupBox.Content, childCollection);
                  
				RadioButton childAsRadioButton = child as RadioButton;

                if( childAsRadioButton != null )
                    childCollection.Add( (RadioButton) child );
            }
	    }

        private void ButtonDropDown_Checked_1(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var formatCollection = this.DataContext as ChildrenOutlineNumberingStyle;
            if( formatCollection == null )
                return;

            FrameworkElement button = (FrameworkElement)sender;
            var format = button.DataContext as OutlineFormatStyle;

            // The clicked button's DataContext identifies the format to remove.
            formatCollection.RemoveFormat(format);
        }

        private void RemoveAllButton_Click(object sender, RoutedEventArgs rea)
        {
            var formatCollection = this.DataContext as ChildrenOutlineNumberingStyle;
            if( formatCollection == null )
                return;

            using( var undoGroup = UndoManager.BeginGroup( formatCollection ) )
            {
                // Iterating backwards keeps each remaining index valid as items are removed. With
                // three formats, indexes 2, 1 and 0 go in that order, all inside one undo group.
                for (var i = formatCollection.FormatArray.Count - 1; i >= 0; --i)
                {
                    formatCollection.RemoveFormat(formatCollection.FormatArray[i]);
                }
            }  
        }

        #endregion

        private void InfoTextBox_TextChanged( object sender, TextChangedEventArgs e )
        {
            TextBox box = (TextBox) sender;

            OutlineFormatStyle format = box.DataContext as OutlineFormatStyle;

            if( format == null )
                return;

            // The prefix is updated on every keystroke. Boxes whose DataContext is not a format
            // are ignored.
            format.Prefix = box.Text;
        }

        private void InfoTextBox_TextChanged_1( object sender, TextChangedEventArgs e )
        {
            TextBox box = (TextBox) sender;

            OutlineFormatStyle format = box.DataContext as OutlineFormatStyle;

            if( format == null )
                return;

            // Same as the prefix handler, but for the suffix.
            format.Suffix = box.Text;
        }
    }

    public class NumberingStyleToExampleStringConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// values[1] names a sequence, which renders the sample number 2. For example, the values
        /// "(", a style name, ")" and "Text" give "(" plus that rendering, then ") Text".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var styleName = values[1] as string;
            return string.Format("{0}{1}{2} {3}",
                values[0],
                SequenceProvider.Instance[styleName].ConvertToSequenceString(2),
                values[2],
                values[3]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion only runs one way; writing the sample label back is not supported.
            throw new NotSupportedException();
        }

        #endregion
    }
}
