/*
 * Builds rounded-rectangle outlines with GDI+. One pair of overloads returns a GraphicsPath placed
 * at a given rectangle, and the other returns a Region drawn from the origin at a given size. Both
 * clamp the corner diameter (twice the radius) to the shorter side and trace the corners clockwise
 * from the top right. An excluded corner becomes a zero-length line at the exact corner point, so
 * the closed figure passes through it squarely. A radius of zero or less gives a plain rectangle,
 * and the caller owns the returned object.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Forms;

namespace MineTro.Utils.Drawing.Drawing2D
{
  public static class GraphicsPathHelper
  {
    //EXTERNAL CALLS
    public static GraphicsPath GetRoundedRectanglePath(RectangleF rect, float radius)
    {
      // Passing false for every flag rounds all four corners.
      return GetRoundedRectanglePath(rect, radius, false, false, false, false);
    }
    public static GraphicsPath GetRoundedRectanglePath(RectangleF rect, float radius, 
      bool excludeTopLeft, bool excludeTopRight, bool excludeBottomRight, bool excludeBottomLeft)
    {
      GraphicsPath path = new GraphicsPath();   //using statement probably not ideal here, as we do return the path

      float diameter;
      diameter = radius * 2;

      if (diameter > 0)
      {
        #region Normal Rounded Corners

        //Ensure we don't try to paint an arc that's too large
        if (rect.Height <= rect.Width)
        {
          // Keeps each arc inside the rectangle. For a 100x20 rect with radius 15, the diameter of
          // 30 is clamped to 20, so the short ends become full semicircles.
          if (diameter > rect.Height)
            diameter = rect.Height;
        }
        else if (diameter > rect.Width)
          diameter = rect.Width;

        path.StartFigure();

        //PLOT CORNERS

        //..Top Right
        if (!excludeTopRight)
        {
          // The quarter from 270 to 360 degrees is the top-right corner. Each AddArc joins the
          // previous point with a straight line, and those joins form the straight edges.
          path.AddArc(rect.Right - diameter, rect.Y, diameter, diameter, 270F, 90F);
        }
        else path.AddLine(rect.Right, rect.Y, rect.Right, rect.Y);

        //..Bottom Right
        if (!excludeBottomRight)
        {
          path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0F, 90F);
        }
        else path.AddLine(rect.Right, rect.Bottom, rect.Right, rect.Bottom);

        //..Bottom Left
        if (!excludeBottomLeft)
        {
          path.AddArc(rect.X, rect.Bottom - diameter, diameter, diameter, 90F, 90F);
        }
        else path.AddLine(rect.X, rect.Bottom, rect.X, rect.Bottom);

        //..Top Left
        if (!excludeTopLeft)
        {
          path.AddArc(rect.X, rect.Y, diameter, diameter, 180F, 90F);
        }
        else path.AddLine(rect.X, rect.Y, rect.X, rect.Y);

        #endregion

        // Closing the figure adds the top edge from the top-left arc back to the top-right start.
        path.CloseAllFigures();
      }
      else
      {
        #region Square Corners
        //Square Corners: Simple sizing
        path.StartFigure();
        // AddRectangle adds its own closed figure, so this branch needs no further points.
        path.AddRectangle(rect);
        path.CloseAllFigures();
        #endregion
      };

      return path;
    }

    public static Region GetRoundedRegion(SizeF size, float radius)
    {
      return GetRoundedRegion(size, radius, false, false, false, false);
    }
    public static Region GetRoundedRegion(SizeF size, float radius,
      bool excludeTopLeft, bool excludeTopRight, bool excludeBottomRight, bool excludeBottomLeft )
    {

      float diameter;

      diameter = radius * 2;
      // Coordinates here start at (0,0) rather than at a rectangle's position, because the region
      // is meant to be sized from the origin.
      GraphicsPath gp = new GraphicsPath();  //using statement probably not ideal here.  We return a (managed) result obj below.

      
      if (diameter > 0)
      {
        #region Normal Rounded Corners
        //..Ensure we don't try to paint an arc that's too large
        if (size.Height < size.Width)
        {
          // Uses strict less-than, so square sizes take the width branch, which clamps to the same
          // value.
          if (diameter > size.Height)
            diameter = size.Height;
        }
        else if (diameter > size.Width)
          diameter = size.Width;

        gp.StartFigure();

        //..Top Right
        if (!excludeTopRight)
        {
          // The arc box is diameter - 1 wide, so it ends one unit before size.Width.
          gp.AddArc(size.Width - diameter, 0, diameter - 1, diameter - 1,
                        270, 90);
        }
        else gp.AddLine(size.Width, 0, size.Width, 0);

        //..Bottom Right

        if (!excludeBottomRight)
        {
          // This draws an explicit right edge between the two right-hand arcs. The left edge comes
          // only from closing the figure.
          gp.AddLine(size.Width, diameter / 2, size.Width, size.Height - diameter / 2);
          gp.AddArc(size.Width - diameter, size.Height - diameter, 
            diameter - 1, diameter - 1, 0, 90);
        }
        else gp.AddLine(size.Width, size.Height, size.Width, size.Height);

        //..Bottom Left
        if (!excludeBottomLeft)
        {
          gp.AddLine(size.Width - diameter / 2, size.Height, diameter / 2, size.Height);
          gp.AddArc(0, size.Height - diameter, diameter - 1, diameter - 1, 90, 90);
        }
        else gp.AddLine(0, size.Height, 0, size.Height);
        //..Top Left
        if (!excludeTopLeft)
        {
          gp.AddArc(0, 0, diameter - 1, diameter - 1, 180, 90);
        }
        else gp.AddLine(0, 0, 0, 0);

        #endregion
        gp.CloseAllFigures();
      }
      else
      {
        #region Square Corners
        gp.StartFigure();
        // With four zero-length lines at the corners, closing the figure yields a plain four-point
        // rectangle.
        gp.AddLine(size.Width, 0, size.Width, 0);
        gp.AddLine(size.Width, size.Height, size.Width, size.Height);
        gp.AddLine(0, size.Height, 0, size.Height);
        gp.AddLine(0, 0, 0, 0);
        gp.CloseAllFigures();
        #endregion
      };
      Region result = new Region(gp); //REGION RESULT
      // Only the temporary path is disposed here. The returned region must still be disposed by
      // the caller.
      gp.Dispose();
      return result;
    }
  }
}
