/*
 * Builds a single shared, observable list of the system fonts that a TextBlock can measure without
 * throwing, so GUI code can bind to it. The private constructor takes a snapshot of
 * NMFont.SystemFonts and starts NMFonts empty. Initialize tests the fonts on a background STA
 * thread and keeps only those that pass. It then hands them to a callback passed to Send, which
 * fills NMFonts, sets IsInitialized and raises Initialized. Because Initialized fires only once,
 * code should subscribe before calling Initialize or check IsInitialized first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MineTro.Data;

namespace MineTro.Gui
{
    public class FontListProvider : DependencyObject
    {
        /// <summary>
        /// Registered with no change callback; the constructor sets it to an empty collection, and
        /// that instance is filled in place.
        /// </summary>
        public static readonly DependencyProperty NMFontsProperty =
            DependencyProperty.Register("NMFonts", typeof (ObservableCollection<NMFont>), typeof (FontListProvider),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        private static FontListProvider _instance;

        private EventHandler _initialized;

        private NMFont[] _systemFonts;

        private bool _isInitialized;
        private FontListProvider()
        {
            _systemFonts = NMFont.SystemFonts;
            NMFonts = new ObservableCollection<NMFont>();
        }

        public static FontListProvider Instance
        {
            get
            {
                // Created on first access, which is also when the system font list is captured.
                if (_instance == null)
                {
                    _instance = new FontListProvider();
                }
                return _instance;
            }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }

        #region Event Handling
        public event EventHandler Initialized
        {
            add
            {
                // Lock-free subscribe: the handler is combined with a snapshot and written back
                // only if no other thread has changed _initialized in the meantime; otherwise the
                // loop retries with the newer value.
                EventHandler handler2;
                EventHandler handler = _initialized;
                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler) Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref _initialized, handler3, handler2);
                } while (handler != handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler handler = _initialized;
                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler) Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref _initialized, handler3, handler2);
                } while (handler != handler2);
            }
        }
        #endregion

        public void Initialize()
        {
            var thread = new Thread(ThreadRoutineInitialize);
            // TextBlock is a WPF element, and WPF elements must be created on an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private void ThreadRoutineInitialize()
        {
            var nmFonts = new List<NMFont>();
            foreach (var systemFont in _systemFonts)
            {
                TextBlock textBlock;
                try
                {
                    textBlock = new TextBlock
                                    {
                                        FontFamily = systemFont.GetFontFamily(null),
                                        Text = systemFont.GetDisplayName(null),
                                        FontSize = 12,
                                    };
                    // Measuring the block makes WPF use the font, so a font that cannot be used
                    // throws here and the empty catch skips it.
                    textBlock.Measure(new Size(1000, 1000));
                    nmFonts.Add(systemFont);
                }
                catch (Exception)
                {
                }
            }

            // The list is built on the worker thread, and NMFonts is changed only inside this
            // callback.
            this.Send(()=>
                     {
                         foreach (var nmFont in nmFonts)
                         {
                             NMFonts.Add(nmFont);
                         }
                         IsInitialized = true;
                         _initialized.RaiseEvent(this, EventArgs.Empty);
                     });
        }

        public ObservableCollection<NMFont> NMFonts
        {
            get { return (ObservableCollection<NMFont>) GetValue(NMFontsProperty); }
            set { SetValue(NMFontsProperty, value); }
        }
    }
}
