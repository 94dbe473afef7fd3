/*
 * Shows the thumbnail for the presentation slide bound as DataContext, and uses the DocumentView
 * dependency property to reach the document. A change to either value calls ChangeSnapShot, which
 * picks what to show. The intro slide gets a title snapshot and the placeholder slide gets a
 * create-slide button. Any other slide gets a wait animation, which is later replaced by an image
 * that the slide images manager delivers through a callback. The content always sits at child
 * index 0, so the red editing border, appended later, draws on top. Handlers on the data slide
 * keep the context menu, the grayscale look for hidden slides and the editing frame in sync.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LearnWPF.Effects;
using MineTro.Common;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Gui.View;
using MineTro.Presenter;
using MineTro.Utils;
using MineTro.Wpf.Controls;
using MenuItem = System.Windows.Controls.MenuItem;
using DocumentView = MineTro.Gui.View.DocumentView;

namespace MineTro.Gui.Presentation
{
	public class PresentationSlide : Grid
	{
		public static readonly DependencyProperty DocumentViewProperty = DependencyProperty.Register("DocumentView", typeof(DocumentView), typeof(PresentationSlide), new PropertyMetadata(DocumentView_PropertyChanged));

		public DocumentView DocumentView
		{
			get { return (DocumentView)GetValue(DocumentViewProperty); }
			set { SetValue(DocumentViewProperty, value); }
		}

		public PresentationSlide()
		{
			Background = Brushes.Transparent;
			// A wait animation is shown from the start, before any slide is bound, so
			// _currentContentControl is never null when ChangeSnapShot reads its Tag.
			SetCurrentContentControl(GetSlideControl());
			DataContextChanged += OnDataContextChanged;
		}

		/// <summary>
		/// Removes the previous content element and inserts cc at index 0, so the content stays
		/// beneath the editing frame, which is added after it.
		/// </summary>
		private void SetCurrentContentControl(FrameworkElement cc)
		{
		    if (_currentContentControl != null)
			{
				Children.Remove(_currentContentControl);
			}
			_currentContentControl = cc;
			Children.Insert(0, _currentContentControl);
		}

		/// <summary>
		/// Removes the bound slide from the document's slide list inside an undo group opened on
		/// the document.
		/// </summary>
		private void OnRemoveSelectedSlideClicked(object sender, RoutedEventArgs e)
		{
			var slide = _dataSlide;

		    using (UndoManager.BeginGroup(DocumentView.Document))
		    {
                DocumentView.Document.PresentationSlides.IndexOf(slide);
                DocumentView.Document.PresentationSlides.Remove(slide);
            }
		}

		/// <summary>
		/// Does nothing until both the data slide and DocumentView are set, which is why both
		/// change handlers call it. requireSlideImageFromFileSystem is passed to the images
		/// manager: the data-context and DocumentView paths pass false, and the snapshot-changed
		/// event passes true.
		/// </summary>
		private void ChangeSnapShot(bool requireSlideImageFromFileSystem)
		{
			var slide = _dataSlide;
			if (slide == null)
				return;
			if (DocumentView == null)
				return;

			RebuildContextMenu();

			// The intro and placeholder branches return early, so they never request a slide image
			// or update the editing frame.
			if (IsIntroSlide())
			{
				SetCurrentContentControl(CreateIntroSnapshot(DocumentView.Document, SnapshotRender.RecommendedSnapshotWidth, SnapshotRender.RecommendedSnapshotHeight));
				return;
			}
			else if (IsAddNewSlide())
			{
                var btn = new NMButtonDropDownEx
                              {
                                  Height = SnapshotRender.RecommendedSnapshotHeight,
                                  Command = PresentationCommands.CreatePresentationSlide
                              };
			    // The label font size is 70 when the UI culture's language is German and 80
			    // otherwise. The Viewbox around the button scales the result to the thumbnail.
			    var width = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de" ? 70 : 80;

			    var textBlock = new TextBlock(new Run(CommandNames.CreatePresentationSlideCommand.Localize()))
			                    {
			                        TextWrapping = TextWrapping.Wrap,
			                        Width = SnapshotRender.RecommendedSnapshotWidth,
			                        FontSize = width,
			                        TextAlignment = TextAlignment.Center,
			                    };
			    btn.Header = textBlock;

                var tooltipText = new TextBlock(new Run(CommandNames.CreatePresentationSlideCommand_Tooltip.Localize()))
                                  {
                                      Width = 180,
                                      TextWrapping = TextWrapping.Wrap
                                  };
                
                var tooltip = new DevComponents.WpfRibbon.SuperToolTip
                                  {
                                      Header = CommandNames.CreatePresentationSlideCommand.Localize(),
                                      Content = tooltipText
                                  };

                var e = new Viewbox { Child = btn, ToolTip = tooltip };
                SetCurrentContentControl(e);
                return;
			}
				//It must be a presentation slide (snapshot or not)
			else if (OptionWizard.WaitAnimation.Equals(_currentContentControl.Tag))
			{
				// do nothing if currentContentControl is the wait animation. because the load slide thread will change the image itself 
			}
			else
			{
				// Any other content, such as an earlier image, is replaced by the wait animation
				// until the new image arrives through the callback below.
				SetCurrentContentControl(GetSlideControl());
			}

            DocumentView.PresentationSlideImagesManager.RequireSlideImage(_dataSlide, requireSlideImageFromFileSystem, OnPresentationSlideImageGenerated);

			RebuildEditingFrame();
		}

		private bool IsAddNewSlide()
		{
			// Compares by reference against the shared SlideList.SlideForCreateNewSlide instance.
			return SlideList.SlideForCreateNewSlide == _dataSlide;
		}

		/// <summary>
		/// Builds the intro thumbnail at the given size from a TitlePresenter. It uses the
		/// presentation title, falls back to the map name from
		/// DocumentView.GetMapNameForPresentation when the title is null or empty, and adds the
		/// subtitle. When createForPrinting is true, the background is left null instead of dark
		/// slate gray.
		/// </summary>
		public static Viewbox CreateIntroSnapshot(Document doc, double width, double height, bool createForPrinting = false)
		{
			PresentationSettings settings = doc.PresentationSettings;
			return new Viewbox
						  {
							  Child = new Grid
										  {
											  Width = width,
											  Height = height,
											  Background = createForPrinting ? null : Brushes.DarkSlateGray,
											  HorizontalAlignment = HorizontalAlignment.Center,
											  VerticalAlignment = VerticalAlignment.Center,
											  Children =
													{
														new TitlePresenter(string.IsNullOrEmpty(settings.Title) ? DocumentView.GetMapNameForPresentation(doc) : settings.Title, settings.SubTitle, createForPrinting),
													}
										  },
							  Stretch = Stretch.Uniform
						  };
		}

		private bool IsIntroSlide()
		{
			// Reads DocumentView.Document, so it needs DocumentView to be set.
			return _dataSlide == DocumentView.Document.WelcomeScreenSlide;
		}

		private void OnPresentationSlideImageGenerated(BitmapSource image, long id)
		{
			// Posts the UI update to this control's dispatcher at ApplicationIdle priority, so it
			// runs once pending higher-priority work is done. The id argument is not used.
			Dispatcher.BeginInvoke(new Action(() =>{

				var slide = new Image
				{
					Source = image,
					SnapsToDevicePixels = true
				};

				// Uses high-quality scaling because the Viewbox resizes the bitmap to fit the
				// thumbnail.
				RenderOptions.SetBitmapScalingMode(slide, BitmapScalingMode.HighQuality);

			    SetCurrentContentControl(new Viewbox
							  {
								  Child = slide,
								  Stretch = Stretch.Uniform
							  });
			}),DispatcherPriority.ApplicationIdle);
		}

		/// <summary>
		/// Builds a thumbnail-sized transparent grid with a centred, half-size wait animation,
		/// wrapped in a Viewbox. The Viewbox Tag is set to OptionWizard.WaitAnimation, which
		/// ChangeSnapShot checks to recognise this placeholder.
		/// </summary>
		private FrameworkElement GetSlideControl()
		{
			var snapShotControl = new Grid
								  {
									  Width = SnapshotRender.RecommendedSnapshotWidth,
									  Height = SnapshotRender.RecommendedSnapshotHeight,
									  Background = Brushes.Transparent,
									  Children =
										  {
											  new WaitAnimationBox
												  {
													  HorizontalAlignment = HorizontalAlignment.Center,
													  VerticalAlignment = VerticalAlignment.Center,
													  Height = SnapshotRender.RecommendedSnapshotHeight / 2,
													  Width = SnapshotRender.RecommendedSnapshotWidth / 2
												  }
										  }
								  };

			
			var viewBox = new Viewbox
				{
					Child = snapShotControl,
					Stretch = Stretch.Uniform,
					Tag = OptionWizard.WaitAnimation
				};

		    return viewBox;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			// A single click selects the slide, unless it is the create-new placeholder. Any other
			// click count opens the presentation settings for the intro slide, or toggles editing
			// for a normal slide.
			switch (e.ClickCount)
			{
				case 1:
					if (!IsAddNewSlide())
					{
						PresentationCommands.SelectPresentationSlide.Execute(_dataSlide, null);
					}
					break;

				default:
					if (IsIntroSlide())
					{
						PresentationCommands.PresentationSetting.Execute(null, null);
					}
					else if (!IsAddNewSlide())
					{
						PresentationCommands.ToggleEditingPresentationSlide.Execute(_dataSlide, null);
					}
					break;
			}
		}
        

        /// <summary>
        /// Moves the three slide event subscriptions from the old data slide to the new one, so the
        /// control stops reacting to its previous slide, then refreshes the content and grayscale.
        /// A DataContext that is not a data slide leaves _dataSlide null and the current content as
        /// it was.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_dataSlide != null)
			{
				_dataSlide.SlideSnapshotChanged -= OnSlideSnapShotChanged;
				_dataSlide.IsInEditingChanged -= OnSlideIsInEditingChanged;
				_dataSlide.AttachedPropertyChanged -= DataSlide_AttachedPropertyChanged;
			}

			_dataSlide = DataContext as Data.PresentationSlide;

			if (_dataSlide != null)
			{
				_dataSlide.SlideSnapshotChanged += OnSlideSnapShotChanged;
                _dataSlide.IsInEditingChanged += OnSlideIsInEditingChanged;
                _dataSlide.AttachedPropertyChanged += DataSlide_AttachedPropertyChanged;
				ChangeSnapShot(false);

				RefreshGrayScale();
			}
		}

	    /// <summary>
	    /// Only a change to the Hidden property updates the menu check mark, but the grayscale look
	    /// is refreshed for every attached property change.
	    /// </summary>
	    private void DataSlide_AttachedPropertyChanged(object sender, AttachedPropertyChangedEventArgs e)
	    {
	        if (e.Property.Name == CoreData.Hidden.Name)
	        {
                if (_IsHiddenMenuItem != null)
                    _IsHiddenMenuItem.IsChecked = _dataSlide.IsHidden;
	        }

	        RefreshGrayScale();
	    }
        
	    /// <summary>
	    /// Hidden slides are drawn in grayscale at half opacity; clearing the effect and restoring
	    /// full opacity gives the normal look.
	    /// </summary>
	    private void RefreshGrayScale()
	    {
	        var isHidden = _dataSlide.IsHidden;

            if (isHidden)
            {
                Effect = new GrayScaleEffect();
                Opacity = 0.5;
            }
            else
            {
                Effect = null;
                Opacity = 1;
            }
	    }

	    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
		{
			base.OnContextMenuOpening(e);

			// Intro and placeholder slides are skipped because their menus contain no editing
			// item.
			if (IsIntroSlide() || IsAddNewSlide())
				return;

            // Set on every opening because the check mark reflects the view's current editing
            // slide.
            _IsEditingMenuItem.IsChecked = DocumentView.Document.View.CurrentEditingSlide == _dataSlide;
		}

		/// <summary>
		/// Rebuilds only when the menu was made for a different slide, and uses the menu's Tag to
		/// remember which slide that was. The placeholder slide gets no menu. The intro slide gets
		/// the hide toggle and settings, and other slides get remove, hide, edit and move-to-top
		/// and move-to-bottom items. Start presentation is added when
		/// Context.Instance.PlatinumFeaturesEnabled is true.
		/// </summary>
		private void RebuildContextMenu()
		{
			if (ContextMenu != null && ContextMenu.Tag == _dataSlide)
				return;

			if (IsAddNewSlide())
			{
				ContextMenu = null;
				return;
			}

			ContextMenu = new ContextMenu { Tag = _dataSlide };

			if (!IsIntroSlide())
			{
				MenuItem removeSlideMenuItem = new MenuItem { Header = PresentationApplicationCommands.RemoveSelectedSlide.Text.Localize() };
				removeSlideMenuItem.Click += OnRemoveSelectedSlideClicked;
				ContextMenu.Items.Add(removeSlideMenuItem);
			}
            MenuItem isHiddenMenuItem = new MenuItem { Header = CommandNames.ToggleIsHiddenPresentationSlide.Localize() };
            isHiddenMenuItem.Click += OnToggleIsHiddenMenuItemClicked;
            ContextMenu.Items.Add(isHiddenMenuItem);
            isHiddenMenuItem.IsCheckable = true;
            isHiddenMenuItem.IsChecked = _dataSlide.IsHidden;
            // Kept so DataSlide_AttachedPropertyChanged can update the check mark without
            // rebuilding the menu.
            _IsHiddenMenuItem = isHiddenMenuItem;

		    ContextMenu.Items.Add(new Separator());

            
			if (IsIntroSlide())
			{
			    var presentationSettings = new MenuItem()
			                                   {
			                                       Header = PresentationApplicationCommands.PresentationSetting.Text.Localize(),
			                                   };
			    presentationSettings.CommandParameter = this._dataSlide;
			    presentationSettings.Command = PresentationCommands.PresentationSetting;
			    ContextMenu.Items.Add(presentationSettings);
			}
		    else
		    {
		        // Stored so OnContextMenuOpening can set its check state, which starts unchecked
		        // here.
		        var isEditingMenuItem = _IsEditingMenuItem = new MenuItem();
		        isEditingMenuItem.Header = PresentationApplicationCommands.EditSelectedSlide.Text.Localize();
		        isEditingMenuItem.Command = PresentationCommands.ToggleEditingPresentationSlide;
		        isEditingMenuItem.CommandParameter = _dataSlide;
		        isEditingMenuItem.IsCheckable = true;
                isEditingMenuItem.IsChecked = false;
                ContextMenu.Items.Add(isEditingMenuItem);
                ContextMenu.Items.Add(new Separator());

                MenuItem moveSlideUpMenuItem = new MenuItem { Header = PresentationApplicationCommands.MoveSlideToTop.Text.Localize() };
                moveSlideUpMenuItem.Command = PresentationCommands.MoveSlideToTop;
                moveSlideUpMenuItem.CommandParameter = _dataSlide;
                ContextMenu.Items.Add(moveSlideUpMenuItem);
                MenuItem moveSlideDownMenuItem = new MenuItem { Header = PresentationApplicationCommands.MoveSlideToBottom.Text.Localize() };
                moveSlideDownMenuItem.Command = PresentationCommands.MoveSlideToBottom;
                moveSlideDownMenuItem.CommandParameter = _dataSlide;
                ContextMenu.Items.Add(moveSlideDownMenuItem);
		    }

		    if (Context.Instance.PlatinumFeaturesEnabled)
		    {
                ContextMenu.Items.Add(new Separator());
                MenuItem startPresentation = new MenuItem { Header = PresentationApplicationCommands.StartPresentation.Text.Localize() };
                startPresentation.Command = PresentationCommands.StartPresentation;
                startPresentation.CommandParameter = _dataSlide;
                ContextMenu.Items.Add(startPresentation);
		    }
		}

        void OnToggleIsHiddenMenuItemClicked(object sender, RoutedEventArgs e)
        {
            // Flips IsHidden inside an undo group opened on the slide.
            using (UndoManager.BeginGroup(_dataSlide))
            {
                _dataSlide.IsHidden = !_dataSlide.IsHidden;
            }
        }

        private void OnSlideSnapShotChanged(object sender, EventArgs e)
		{
			// The snapshot event may arrive off the UI thread. In that case the handler re-posts
			// itself to the dispatcher and returns, so ChangeSnapShot runs on the UI thread and
			// requests the image from the file system.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => OnSlideSnapShotChanged(sender, e)));
				return;
			}

		    ChangeSnapShot(true);
		}


        void OnSlideIsInEditingChanged(object sender, EventArgs e)
        {
            RebuildEditingFrame();
        }

        /// <summary>
        /// Adds the red border while the slide is being edited and removes it otherwise. The null
        /// checks on _editingFrame keep at most one border among the children.
        /// </summary>
        void RebuildEditingFrame()
        {
            var isInEditing = _dataSlide.IsInEditing;

            if (isInEditing)
            {
                if (_editingFrame == null)
                {
                    _editingFrame = new Border
                    {
                       BorderThickness = new Thickness(3),
                       BorderBrush = Brushes.Red,
                       Opacity = 0.8,
                    };
                    Children.Add(_editingFrame);
                }
            }
            else
            {
                if (_editingFrame != null)
                {
                    Children.Remove(_editingFrame);
                    _editingFrame = null;
                }
            }
        }

		#region Dependency properties

		/// <summary>
		/// Called by WPF when DocumentView changes; it rebuilds the content without asking for the
		/// image from the file system.
		/// </summary>
		private static void DocumentView_PropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
			PresentationSlide presentationSlide = (PresentationSlide)dp;
			presentationSlide.ChangeSnapShot(false);
		}

		#endregion

		#region Private fields

		private Data.PresentationSlide _dataSlide;
		private FrameworkElement _currentContentControl;
		private MenuItem _IsHiddenMenuItem;
        private MenuItem _IsEditingMenuItem;
		private Border _editingFrame = null;

		#endregion
	}
}
