// Stand-in for DevComponents DotNetBar (not served by any registry): the colour scheme of a
// button; only the angle of the dock site's gradient is set, and a plain button has no dock site
// to paint it on.
namespace DevComponents.DotNetBar
{
	public class ColorScheme
	{
		public int DockSiteBackColorGradientAngle { get; set; }
	}
}
