/*
 * A round control for choosing an angle. A 47-pixel wheel image is composed once and drawn rotated
 * by the current angle. Mouse drags and arrow or page keys all go through DegreeAngle, which wraps
 * the value into 0 to 359, repaints and raises AngleChanged. Angle exposes the same value in
 * radians. When disabled, the wheel is drawn in grayscale and drags are ignored.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Imaging;

using MineTro.Utils.Drawing;

namespace MineTro.GUI
{
    /// <summary>
    /// A slider with a rainbow.
    /// </summary>
	[DefaultEvent("AngleChanged")]
	public class RainbowSlider : Control
	{
		private Bitmap image;
		private int angle;
		private float angleDown;

		public RainbowSlider()
		{
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle (ControlStyles.SupportsTransparentBackColor, true);

			// Layers are drawn in order: circle, knob near the top, then border, so rotating the
			// whole bitmap carries the knob around the wheel.
			image = new Bitmap( 47, 47 );
			using( Graphics g = Graphics.FromImage( image ) )
			{
				// This generates the rainbow Image at runtime for a smaller size
					g.DrawImage( MsgStr.Circle3, 1, 1, 45, 45);
					g.DrawImage( MsgStr.RainbowSliderEnabledKnob, 13, 2 , 15, 15);
					g.DrawImage( MsgStr.BorderCircle, 1, 1, 45, 45);
			}
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			if( disposing )
				image.Dispose();
		}

		protected override Size DefaultSize
		{
			get { return new Size( 47, 47 ); }
		}

		public virtual int DegreeAngle
		{
			get { return angle; }
			set
			{
				// C# % keeps the dividend's sign, so negative results are shifted up: -1 becomes
				// 359, and 725 becomes 5.
				value %= 360;
				if( value < 0 )
				{
					value += 360;
				}
				if( angle == value )
				{
					return;
				}
				angle = value;
				Invalidate();
				OnAngleChanged( EventArgs.Empty );
			}
		}

		public double Angle
		{
			get { return Math.PI * DegreeAngle / 180.0; }
			set { DegreeAngle = (int)( Math.Round( 180.0 * value / Math.PI ) ); }
		}

		public event EventHandler AngleChanged;

		protected virtual void OnAngleChanged( EventArgs e )
		{
			if ( AngleChanged != null )
				AngleChanged( this, e );
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );
			int s = Width < Height ? Width : Height;
			// draw circle view image
			int midpoint = s / 2;
			//do not use rotateflip: the image can behave strange! 
			e.Graphics.TranslateTransform( midpoint, midpoint );
			e.Graphics.RotateTransform( DegreeAngle );

			if( Enabled )
			{
				e.Graphics.DrawImage( image, -midpoint, -midpoint, s, s );
			}
			else
			{
				using( System.Drawing.Image img = MineTro.Utils.Drawing.Image.GetGrayScaleImage( image ) )
					e.Graphics.DrawImage( img, new Rectangle( new Point( -midpoint, -midpoint ), new Size( s, s ) ), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel );
			}
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			base.OnMouseDown( e );
			// Stores the offset between the pointer's angle and the current angle, so a drag
			// rotates relative to the press instead of snapping. The centre 23 assumes the
			// 47-pixel size.
			angleDown = AngleFor( e.X - 23, e.Y - 23 ) - DegreeAngle;
			Focus();
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			base.OnMouseMove( e );
			if( Enabled && Capture )
			{
				float m = AngleFor( e.X - 23, e.Y - 23 );
				// For example, pressing at 90 with angle 30 gives offset 60, and moving to 120
				// then sets 60. The cast truncates before the setter wraps the value.
				DegreeAngle = (int)( m - angleDown );
			}
		}

		private float AngleFor( int x, int y )
		{
			// Because y grows downward, 0 points right and angles grow clockwise, matching
			// RotateTransform on screen.
			return (float)( 180.0 * Math.Atan2( y, x ) / Math.PI );
		}

		protected override bool ProcessDialogKey( Keys keyData )
		{
			switch( keyData )
			{
				case Keys.Left:
				case Keys.Up:
					DegreeAngle--;
					return true;
				case Keys.Right:
				case Keys.Down:
					DegreeAngle++;
					return true;
				case Keys.PageUp:
					DegreeAngle -= 10;
					return true;
				case Keys.PageDown:
					DegreeAngle += 10;
					return true;
			}
			return base.ProcessDialogKey( keyData );
		}

		protected override void OnGotFocus( EventArgs e )
		{
			base.OnGotFocus( e );
			Invalidate();
		}

		protected override void OnLostFocus( EventArgs e )
		{
			base.OnLostFocus( e );
			Invalidate();
		}

		protected override void OnEnabledChanged( EventArgs e )
		{
			base.OnEnabledChanged( e );
			Invalidate();
		}
	}
}
