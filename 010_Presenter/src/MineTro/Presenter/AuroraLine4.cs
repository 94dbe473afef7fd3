/*
 * A clipped, transparent canvas layer with one tall white band shaded from left to right, whose
 * middle gradient stop drifts between limits set for that stripe. On the first Loaded it builds
 * the stripe list, hooks size changes, creates and lays out the band, then starts a chain of eases
 * in which each completed ease starts the next. The stripe is flagged horizontal, so layout pins
 * it to the right quarter of the canvas at double height. Stop ends the chain by setting
 * isStopped. All instances share one static Random.
 */
using System;
using System.Runtime.Versioning;
using System.Windows;
using System.ComponentModel.Design.Serialization;
using System.Windows.Interop;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Automation.Peers;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using Artefact.Animation;

namespace MineTro.Presenter
{
    public class AuroraLine4 : Canvas, ILayerAnimation
    {
        private const double BaseSize = 60;
        private List<AuroraStripe> lines;
        private bool isStopped = false;
        private Point offsetRange = new Point(0.1, 0.3);

        public AuroraLine4()
        {
            this.Background = Brushes.Transparent;
            this.Loaded += OnLoaded;

            this.ClipToBounds = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The null check keeps a repeated Loaded event from rebuilding the band or starting a
            // second ease chain.
            if (lines == null)
            {
                lines = new List<AuroraStripe>();
                this.SizeChanged += OnSizeChanged;

                CreateShape();
                UpdateColorOffset();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnSizeChanged(e.NewSize.Width, e.NewSize.Height);
        }

        private void CreateShape()
        {
            // This is the animated stop. It starts at 0.5 but is moved to a random value in the
            // stripe's range before the first ease.
            var stopColor = new GradientStop(Color.FromArgb(53, 0xff, 0xff, 0xff), 0.5);
            var b = new Border
            {
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0.5),
                    EndPoint = new Point(1, 0.5),
                    GradientStops = new GradientStopCollection(
                        new[]
                            {
                                new GradientStop(Color.FromArgb(0, 0xff, 0xff, 0xff), 0),
                                new GradientStop(Color.FromArgb(0x55, 0xff, 0xff, 0xff), 0.2),
                                stopColor,
                                new GradientStop(Color.FromArgb(0, 0xff, 0xff, 0xff), 1)
                            })
                },
                RenderTransform = new RotateTransform(0)
            };
            this.Children.Add(b);
            lines.Add(new AuroraStripe
            {
                angle = 0,
                border = b,
                stop = stopColor,
                isHorizontal = true,
                colorOffsetMin=0.25,
                colorOffsetMax=0.9
            });
            
            // Applies the current size at once, because SizeChanged is only hooked during Loaded.
            OnSizeChanged(this.ActualWidth, this.ActualHeight);
        }

        private void UpdateColorOffset()
        {
            foreach (var info in lines)
            {
                info.stop.Offset = GetRandomColorOffset(info);
                UpdateColorOffset(info);
            }
        }

        private double GetRandomColorOffset(AuroraStripe info)
        {
            // Maps [0, 1) linearly onto [colorOffsetMin, colorOffsetMax): a random 0.5 gives 0.575
            // with the limits set in CreateShape.
            return info.colorOffsetMin + rnd.NextDouble() * (info.colorOffsetMax-info.colorOffsetMin);
        }

        private void UpdateColorOffset(AuroraStripe info)
        {
            // A running ease is not cancelled; once stopped, only the next ease in the chain is
            // skipped.
            if (isStopped) return;
            var random = GetRandomColorOffset(info);
            // The duration grows with distance at three times the factor AuroraLine3 uses, so this
            // stop moves more slowly. A move of 0.2 takes between 12 and 14.4 AddEase duration
            // units.
            var ratio = Math.Abs(info.stop.Offset - random);

            ArtefactAnimator.AddEase(info.stop, GradientStop.OffsetProperty, random,
                                     (1 + rnd.NextDouble() * 0.2) * ratio * 60)
                .Complete += (EaseObject x, double y) => UpdateColorOffset(info);
        }

        private void UpdateLineRotation(double angle)
        {
            //use the max of width or height to create some extra space
            var height = ActualHeight;
            var max = Math.Max(ActualWidth, height) * 2;
            foreach (var info in lines)
            {
                //offset (relative) to (absolute) angle
                var offsetAngle = angle + info.angle;
                var t = (RotateTransform)info.border.RenderTransform;
                t.Angle = offsetAngle;
                t.CenterX = max / 2;
                t.CenterY = 0;
            }
        }

        private void OnSizeChanged(double width, double height)
        {
            // Doubling the larger side leaves room past the canvas edges, and ClipToBounds hides
            // it.
            var max = Math.Max(width, height) * 2;
            for (var i = 0; i < lines.Count; ++i)
            {
                var info = lines[i];
                if (info.isHorizontal)
                {
                    // This is the branch the stripe from CreateShape uses. On an 800x600 canvas
                    // the band is 200 wide and 1600 high, placed at left 600 and top 0, so it
                    // covers the right quarter.
                    info.border.Width = width / 4;
                    info.border.Height = max;

                    Canvas.SetLeft(info.border, width / 4 * 3);
                    Canvas.SetTop(info.border, 0);
                }
                else
                {
                    info.border.Width = max;
                    info.border.Height = height / 3;

                    Canvas.SetLeft(info.border, -(info.border.Width - width) / 2);
                    Canvas.SetTop(info.border, height / 5 * 3);
                }
                
            }
        }

        public void Stop()
        {
            // Stopped is raised before isStopped is set, so handlers run while the layer still
            // counts as running.
            Stopped.RaiseEvent(this, EventArgs.Empty);
            isStopped = true;
        }

        public void Terminate()
        {
            Stop();
        }

        public event EventHandler Stopped;

        public bool IsColorDodgeLayer
        {
            get { return true; }
        }

        public UIElement LayerElement
        {
            get { return this; }
        }

        public bool UseFadeInOut
        {
            get { return true; }
        }

        private static Random rnd = new Random();
    }
}
