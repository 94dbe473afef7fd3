/*
 * Shows strings from Strings one at a time, each in a new white TextBlock on LayoutRoot, either
 * fading in and out at a random spot or drifting across the control. A one-shot DispatcherTimer
 * calls PresentCurrentString, which picks a string, sizes it and hands it to presentFade or
 * presentSlide. When a display ends, PresentNoCurrentString schedules the next one through
 * UpdateInTenMins, so the cycle repeats with random pauses. The strings "%TIME%" and "%DATE%" are
 * bound to the Time and Date properties, and a one-second timer keeps those properties current.
 */
using System;
using Artefact.Animation;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Documents;
using MineTro.Wpf.Controls;
using MineTro.Utils;
using System.Windows.Data;



namespace MineTro.Presenter
{
  
	public partial class ScrollingText:UserControl
	{
    
    /// <summary>
    /// Shared by every instance; all positions, sizes, durations and delays are drawn from it.
    /// </summary>
    static Random rand = new Random();
    
		public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof (string), typeof(ScrollingText), new UIPropertyMetadata((object) null));
    public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(string), typeof(ScrollingText), new UIPropertyMetadata((object)null));
    
    public string Time
    {
      get { return (string)GetValue(TimeProperty); }
      set { SetValue(TimeProperty, value); }
    }

    public string Date
    {
      get { return (string)GetValue(DateProperty); }
      set { SetValue(DateProperty, value); }
    }
    
    public bool UsingFadeInOutStyle
    {
      get
      {
        return _usingFadeInOutStyle;
      }
      set
      {
        if (value == _usingFadeInOutStyle)
          return;
        _usingFadeInOutStyle = value;
        // Only a slide leaves _isClosing false, so this fades a sliding string to zero over 1 and
        // then removes it before scheduling the next.
        if (_usingFadeInOutStyle && !_isClosing && current != null)
        {
          current.AlphaTo(0, 1).OnComplete(delegate
                    {
                      if (current != null)
                      {
                        LayoutRoot.Children.Remove(current);
                        current = null;
                        PresentNoCurrentString(Strings);
                      }
                    });
        }
      }
    }
    
    
    /// <summary>
    /// Set to true by presentFade and false by presentSlide, so it records which style the shown
    /// element uses.
    /// </summary>
    bool _isClosing;
		
    bool _usingFadeInOutStyle;

    
    /// <summary>
    /// Runs every second once a time or date string is shown, refreshing Time and Date for the
    /// bound Run.
    /// </summary>
    DispatcherTimer showHide;
    
    /// <summary>
    /// One-shot: its handler stops it after presenting one string, and UpdateInTenMins restarts it
    /// with a fresh interval.
    /// </summary>
    DispatcherTimer tick;

    
    public ScrollingText()
		{
			InitializeComponent();

      tick = new DispatcherTimer();
      tick.Tick += delegate
                   { PresentCurrentString();
                     tick.Stop();
                   };

      showHide = new DispatcherTimer();
      showHide.Tick += delegate{ tickHide();};
      showHide.Interval = TimeSpan.FromMilliseconds(1000);

      // The first string appears after this 5 to 15 second wait plus the 5 to 10 second tick
      // interval, so 10 to 25 seconds in total.
      new Timeout(TimeSpan.FromSeconds(5+(10 * rand.NextDouble())).TotalMilliseconds, true).OnComplete(delegate(Timeout e)
                                                                                                  {
                                                                                                    UpdateInTenMins();
                                                                                                  });


		}

    void tickHide()
    {
      tickTime();
    }

    void tickTime()
    {
      Time = DateTime.Now.ToShortTimeString();
      Date = DateTime.Now.ToShortDateString();
    }
    
    string[] _strings;
    public string[] Strings
    {
      get { return _strings; }
      set
      {
        _strings = value;
      }
    }

    

    /// <summary>
    /// Only one element is shown at a time; callbacks compare against this field to ignore elements
    /// that have been replaced.
    /// </summary>
    FrameworkElement current;
    void PresentCurrentString()
    {
      var strings = Strings;
      if (Strings.IsEmpty())
        return;

      // A string may repeat on consecutive picks.
      var s = strings[rand.Next(strings.Length)];

      var run = new Run(s);

      //Show Time - workaround so can have date in current string
      if (s == "%TIME%" || s == "%DATE%" )
      {
        tickTime();
        var binding = new Binding(s == "%TIME%" ? "Time" : "Date");
        binding.Source = this;
        run.SetBinding(Run.TextProperty, binding);
        
        showHide.Start(); // Update Time shown in scrolling text option
      }



      // A shorter text gets a wider random range; for a 20-character slide, 30 + 80 × r gives 30
      // to 110, and 100 or more characters always gives 30.
      var fontsize = 30 + Math.Max(0,((UsingFadeInOutStyle) ? 50 : 100) - s.Length) * rand.NextDouble();

      if (current != null)
      {
        LayoutRoot.Children.Remove(current);
        current = null;
      }

      current = new TextBlock(run)
                                {
                                  Foreground = Brushes.White,
                                  FontSize = fontsize,
                                  Opacity = 0,
};

      
      // Measuring first fills DesiredSize, which the placement and transforms below need before
      // layout runs.
      current.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      LayoutRoot.Children.Add(current);


      if (UsingFadeInOutStyle)
        presentFade
          (strings);
      else
        presentSlide(strings, s);
        
    }

    void presentFade(string[] strings)
    {
      _isClosing = true;
      
      // Half the element size as a fraction of the control, e.g. 200×50 in 800×400 gives (0.125,
      // 0.0625).
      Vector anchor = current.DesiredSize.ToVector() / 2;
      
      XCanvas.SetAnchorPoint(current, new Point(0.5, 0.5));

      anchor.X = anchor.X/ActualWidth;
      anchor.Y = anchor.Y/ActualHeight;

      Point point;
      // With the centre anchor, keeping the point within [anchor, 1 − anchor] keeps the whole text
      // inside the control; points in the top-left area (x < 0.75 and y < 0.5) are redrawn.
      do
      {
        point = new Point(rand.NextDouble() * (1 - anchor.X * 2), rand.NextDouble() * (1- anchor.Y * 2));
        point += anchor;
      }
      while (point.X < 0.75 && point.Y < 0.5);

      XCanvas.SetXRelative(current, point.X);
      XCanvas.SetYRelative(current, point.Y);
      
      
      current.Opacity = 0;
      var element = current;
      // Fades up to 0.2–0.5 over 1–4, waits 10–30, then fades out over 1–4; the faded element
      // stays in LayoutRoot until the next PresentCurrentString removes it.
      element.AlphaTo(0.2 + (rand.NextDouble()*0.3), 1 + (rand.NextDouble()*3)).OnComplete(delegate(EaseObject e, double s)
                     {
                       if (element != current) return;

                       var t = 10 + 20 * rand.NextDouble();

                       element.AlphaTo(0, 1 + (rand.NextDouble()*3), null, t)
                         .OnComplete(delegate(EaseObject easeObject, double f)
                                     {
                                       if (element != current) return;

                                       PresentNoCurrentString(strings);
                                     });

                     });

    }

    void presentSlide(string[] strings, string s)
    {
      _isClosing = false;

      // Half the time the text is rotated to run vertically and moves along Y; otherwise it moves
      // along X.
      var spin = rand.Next(2) == 1;
      bool isRTL = ContainsRTL(s);
      if (spin)
      {
        
        double x = 0.6 + 0.2 * rand.NextDouble();
        double y = 0;

        
        if (isRTL)
        {
          y = 1;

          var transformGroup = new TransformGroup();
          transformGroup.Children.Add(new RotateTransform(-90));
          // After the −90 rotation the text extends upward from its origin; shifting by its width
          // moves it back down, starting from the bottom edge at y = 1.
          transformGroup.Children.Add(new TranslateTransform(0, current.DesiredSize.Width));
          current.RenderTransform = transformGroup;
        }
        else
          current.RenderTransform = new RotateTransform(-90);
        
        XCanvas.SetXRelative(current, x);
        XCanvas.SetYRelative(current, y);
      }
      else
      {
        double x = 1;
        double y = 0.5 + 0.3 * rand.NextDouble();
        
        if (isRTL)
        {
          x = 0;
          // Puts the right end of the text at the left edge, so it enters from the left and moves
          // right.
          current.RenderTransform = new TranslateTransform(-current.DesiredSize.Width, 0);
        }

        XCanvas.SetXRelative(current, x);
        XCanvas.SetYRelative(current, y);
      }

      var duration = 40 + 20 * rand.NextDouble();
      
      // Long strings get less time and, below, twice the travel distance, so they move faster: a
      // 40-character horizontal string goes from 1 to −4 in 15–35.
      if (s.Length > 30)
        duration = 15 + 20*rand.NextDouble();



      var t1 = 0.5;
      var element = current;
      element.AlphaTo(0.3 + (0.2 * rand.NextDouble()), t1).OnComplete(delegate(EaseObject e, double s1)
          {
            if (element != current) return;

            // Waits duration − 1 before fading, so the 0.5 fade-in, the hold and the 0.5 fade-out
            // together span duration.
            element.AlphaTo(0, t1, null, duration - t1 * 2).OnComplete(delegate(EaseObject easeObject, double f)
                                                                  {
                                                                    if (element != current)
                                                                      return;

                                                                    LayoutRoot.Children.Remove(current);
                                                                    current = null;
                                                                    showHide.Stop();

                                                                    PresentNoCurrentString(strings);
                                                                  });
          });

      if (spin)
      {
        var to = (2);
        if (isRTL)
          to = -to;

        if (s.Length > 30) to *= 2;

        ArtefactAnimator.AddEase(current, XCanvas.YRelativeProperty, to, duration, null);

      }
      else
      {
        var to = (-2);
        if (isRTL)
          to = -to;

        if (s.Length > 30) to *= 2;
        
        ArtefactAnimator.AddEase(current, XCanvas.XRelativeProperty, to, duration, null);
      }
    }

    void PresentNoCurrentString(string[] strings)
    {
      // With n strings this takes the longer path about once in n; with a single string
      // rand.Next(1) is always 0, so it never does.
      if (rand.Next(strings.Length) != 1)
      {
        UpdateInTenMins();
        return;
      }

      // Adds a 10 to 25 second pause before the usual 5 to 10 second timer.
      new Timeout(TimeSpan.FromSeconds((10 + 15 * rand.NextDouble())).TotalMilliseconds, true).OnComplete(delegate
                                                                                                   {
                                                                                                     UpdateInTenMins();
                                                                                                   });
    }

    void UpdateInTenMins()
    {
      // Despite the name, the next string comes 5 to 10 seconds after this call.
      tick.Interval = TimeSpan.FromMilliseconds( 5000 + 5000 * rand.NextDouble());
      tick.Start();
    }

    public bool ContainsRTL(string s)
    {
      foreach (var c in s)
      {
        // Any char code from 1575 through 1609 inclusive counts; one such character makes the
        // whole string right-to-left.
        if (c >= 1575 && c <= 1609)
        {
          return true;
        }
      }

      return false;
    }
  }
}
