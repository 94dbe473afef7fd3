/*
 * Backs a side panel with three media browsers, exposing as dependency properties which panel
 * parts are shown and which tab is selected. The selected tab is read from Settings.Shared in the
 * constructor. OnPropertyChanged writes it back on every later change, so the choice is kept for
 * the next session. The three browser view models are plain fields with no change notification, so
 * the owner must assign them before the panel is bound.
 */
using System.Windows;

namespace MineTro.MediaLibrary
{
  public class SidePanelViewModel : DependencyObject
  {
    public static readonly DependencyProperty IsMediaLibraryVisibleProperty;

    public static readonly DependencyProperty IsUpdateInstallVisibleProperty;

    public static readonly DependencyProperty SelectedTabIndexProperty;

    private MediaBrowserViewModel _imagesVM;

    private MediaBrowserViewModel _adornmentsVM;

    private MediaBrowserViewModel _backgroundImagesVM;

    public SidePanelViewModel()
    {
      // The stored index is passed through Clamp(0, 2), matching the three browsers. This
      // assignment also triggers OnPropertyChanged, but WPF raises that only when the value
      // differs from the default 0, so a stored 0 is not written back.
      this.SelectedTabIndex = Settings.Shared.SelectedMediaLibraryIndex.Clamp(0, 2);
    }

    public MediaBrowserViewModel ImagesVM
    {
      get
      {
        return this._imagesVM;
      }
      set
      {
        this._imagesVM = value;
      }
    }

    public MediaBrowserViewModel AdornmentsVM
    {
      get
      {
        return this._adornmentsVM;
      }
      set
      {
        this._adornmentsVM = value;
      }
    }

    public MediaBrowserViewModel BackgroundImagesVM
    {
      get
      {
        return this._backgroundImagesVM;
      }
      set
      {
        this._backgroundImagesVM = value;
      }
    }

    public bool IsMediaLibraryVisible
    {
      get
      {
        return (bool) this.GetValue(SidePanelViewModel.IsMediaLibraryVisibleProperty);
      }
      set
      {
        this.SetValue(SidePanelViewModel.IsMediaLibraryVisibleProperty, (object) value);
      }
    }

    public bool IsUpdateInstallVisible
    {
      get
      {
        return (bool) this.GetValue(SidePanelViewModel.IsUpdateInstallVisibleProperty);
      }
      set
      {
        this.SetValue(SidePanelViewModel.IsUpdateInstallVisibleProperty, (object) value);
      }
    }

    public int SelectedTabIndex
    {
      get
      {
        return (int) this.GetValue(SidePanelViewModel.SelectedTabIndexProperty);
      }
      set
      {
        this.SetValue(SidePanelViewModel.SelectedTabIndexProperty, (object) value);
      }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      // Only tab changes are persisted; the two visibility flags are never saved.
      if (e.Property != SidePanelViewModel.SelectedTabIndexProperty)
        return;
      Settings.Shared.SelectedMediaLibraryIndex = (int) e.NewValue;
    }

    /// <summary>
    /// Runs before any instance constructor, so the properties are registered before the
    /// constructor's first SetValue. The defaults are: library hidden, update install shown, first
    /// tab.
    /// </summary>
    static SidePanelViewModel()
    {
      SidePanelViewModel.IsMediaLibraryVisibleProperty = DependencyProperty.Register("IsMediaLibraryVisible", typeof (bool), typeof (SidePanelViewModel), new UIPropertyMetadata((object) false));
      SidePanelViewModel.IsUpdateInstallVisibleProperty = DependencyProperty.Register("IsUpdateInstallVisible", typeof (bool), typeof (SidePanelViewModel), new UIPropertyMetadata((object) true));
      SidePanelViewModel.SelectedTabIndexProperty = DependencyProperty.Register("SelectedTabIndex", typeof (int), typeof (SidePanelViewModel), new UIPropertyMetadata((object) 0));
    }
  }
}
