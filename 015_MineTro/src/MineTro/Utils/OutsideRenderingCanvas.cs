/*
 * Canvas that hands its DrawingContext to OnRendering subscribers so outside code can draw in the
 * same render pass.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.Utils
{
    public class OutsideRenderingCanvas : Canvas
    {

        public event EventHandler<GenericEventArgs<DrawingContext>> OnRendering;

        protected override void OnRender (DrawingContext dc)
        {
            base.OnRender(dc);
            // The base drawing runs first, so subscriber output lands on top of the background.
            ExtensionMethods.RaiseEvent(OnRendering, this, new GenericEventArgs<DrawingContext>(dc));
        }
    }
}
