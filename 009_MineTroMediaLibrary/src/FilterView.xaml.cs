/*
 * Code-behind of a filter panel with a hint text box, a toggle that collapses the category list,
 * and category check boxes. The constructor creates the view model and makes it the DataContext.
 * Every check box change asks the view model to raise a filter change, and the collapse state is
 * kept in Settings.Shared.
 */
using System.Windows;
using System.Windows.Controls;
using MineTro.Wpf.Controls;
using System;

namespace MineTro.MediaLibrary
{
  /// <summary>
  /// Interaction logic for FilterView.xaml
  /// </summary>
  public partial class FilterView : UserControl
  {

    public FilterView()
    {
      // The view model becomes the DataContext before InitializeComponent, so XAML bindings find
      // it while loading.
      this.Vm = new FilterViewViewModel();
      this.DataContext = this.Vm;

      this.InitializeComponent();

      //As every 3rd line project needs to be translated, this property is used when no localization for the text can be found
      var defaultTranslation = "Type in text to filter...";
      // Only non-English UI cultures go through Localize; English keeps the literal hint.
      if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName != "en")
        defaultTranslation = "Type in text to filter...".Localize("Default translation is used until real translation is available");

      this.filterTextBox.TextBoxInfo = defaultTranslation;
      // Setting true raises Checked, which collapses the categories. False equals the default, so
      // no event is raised and the categories stay visible.
      this.categoryToggleButton.IsChecked = Settings.Shared.IsCategoryFilterCollapsed;
    }

    public FilterViewViewModel Vm
    {
      get
      {
        return (FilterViewViewModel)GetValue(VmProperty);
      }
      set
      {
        SetValue(VmProperty, value);
      }
    }
    public static readonly DependencyProperty VmProperty = DependencyProperty.Register("Vm", typeof(FilterViewViewModel), typeof(FilterView), new UIPropertyMetadata(null));

    private void filters_Checked(object sender, RoutedEventArgs e)
    {
      this.Vm.FireFilterChanged();
    }

    private void categoryToggleButton_Checked(object sender, RoutedEventArgs e)
    {
      Settings.Shared.IsCategoryFilterCollapsed = this.categoryToggleButton.IsChecked == true;
      if (this.categoryToggleButton.IsChecked != true)
        this.categoriesContentPresenter.Visibility = System.Windows.Visibility.Visible;
      else
        this.categoriesContentPresenter.Visibility = System.Windows.Visibility.Collapsed;
    }

  }
}
