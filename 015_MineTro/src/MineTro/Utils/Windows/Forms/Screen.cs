using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace MineTro.Utils.Windows.Forms
{
	public static class Screen
	{
		public static Bitmap CaptureControl(Control window)
		{
			var rcForm = window.RectangleToScreen(window.DisplayRectangle);

			return CaptureScreenPortion(rcForm);
		}

		public static Bitmap CaptureScreen(CaptureType typeOfCapture)
		{
			Bitmap bmpScreen;
			try
			{
				var rcScreen = System.Windows.Forms.Screen.AllScreens[0].WorkingArea;
				switch (typeOfCapture)
				{
					case CaptureType.PrimaryScreen:
						rcScreen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
						break;
					case CaptureType.VirtualScreen:
						rcScreen = SystemInformation.VirtualScreen;
						break;
					case CaptureType.WorkingArea:
						rcScreen = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
						break;
					default:
						rcScreen = SystemInformation.VirtualScreen;
						break;

				}
				bmpScreen = CaptureScreenPortion(rcScreen);
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to Capture screen portion", ex);
			}

			return bmpScreen;
		}


		public static Bitmap CaptureScreenPortion(Rectangle rc)
		{
			var bitmap = new Bitmap(rc.Width, rc.Height, PixelFormat.Format32bppArgb);

			using (var g = Graphics.FromImage(bitmap))
			{
				g.CopyFromScreen(rc.X, rc.Y, 0, 0, rc.Size, CopyPixelOperation.SourceCopy);
			}

			return bitmap;
		}

		public static Bitmap[] CaptureAllScreens()
		{
			Bitmap[] retVal;
			try
			{
				var screens = System.Windows.Forms.Screen.AllScreens;
				var box = screens[0].WorkingArea;
				retVal = new Bitmap[screens.Length];
				for (var i = 0; i < screens.Length; i++)
				{
                    Rectangle rc;
					if (i > 0)
						rc = screens[i].WorkingArea;
					else
						rc = box;

					var bitmap = new Bitmap(rc.Width, rc.Height, PixelFormat.Format32bppArgb);
					
					bitmap = CaptureScreenPortion(rc);

					retVal[i] = bitmap;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to Capture screen portion", ex);
			}

			return retVal;
		}
	}
}
