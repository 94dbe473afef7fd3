using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal class PageGridLayout
{
    private int printSlidesPerPage;
    private Size pagePrintSize;
    private Thickness margin;
    private bool isOrientationPotrait;
    private double marginTop;
    private double marginBottom;
    private double contentTop;
    private double contentBottom;
    private Rect contentRect;
    private Rect pageSizeRect;
    private Size cellSize;
    private Size contentSize;

    public Size Extent
    {
        get
        {
            return ContentSize;
        }
    }

    public double ContentTop
    {
        get
        {
            return contentTop;
        }
        private set
        {
            contentTop = value;
        }
    }

    public double ContentBottom
    {
        get
        {
            return contentBottom;
        }
        private set
        {
            contentBottom = value;
        }
    }

    public PageGridLayout(int slidesPerPage, Size pagePrintSize, Thickness margin, double marginTop, double marginBottom, bool isOrientationPotrait)
    {
        this.printSlidesPerPage = slidesPerPage;
        this.pagePrintSize = pagePrintSize;
        this.margin = margin;
        this.isOrientationPotrait = isOrientationPotrait;
        this.marginTop = marginTop;
        this.marginBottom = marginBottom;

        CalculateRectangleDynamically();
        CalculatePrintSlideSize();
        CalculatePrintSlideLocation();
    }

    private void CalculateRectangleDynamically()
    {
        pageSizeRect = new Rect(margin.Left, margin.Top, pagePrintSize.Width - margin.Left - margin.Right, pagePrintSize.Height - margin.Top - margin.Bottom);

        ContentRect = new Rect(PageSizeRect.Left, PageSizeRect.Top + marginTop, PageSizeRect.Width, PageSizeRect.Height - marginTop - marginBottom); //分別是兩個headerfooter 大小

        ContentTop = PageSizeRect.Top;
        ContentBottom = ContentRect.Bottom;
    }

    private void CalculatePrintSlideSize()
    {
        switch (printSlidesPerPage)
        {
            case 1:
                CellSize = new Size(Math.Min(pagePrintSize.Width / 1.2, pagePrintSize.Height/2), Math.Min(pagePrintSize.Height/1.2, pagePrintSize.Width/2));
                break;
            case 2:
                CellSize = new Size(pagePrintSize.Height / 2.2, pagePrintSize.Width / 2.2);

                CellSize = new Size(Math.Min(pagePrintSize.Width / 1.2, pagePrintSize.Height / 2.2), Math.Min(pagePrintSize.Height / 2.2, pagePrintSize.Width / 2.2));
                break;
            case 3:
                CellSize = new Size(Math.Min(pagePrintSize.Width / 2.2, pagePrintSize.Height / 3.5), Math.Min(pagePrintSize.Height / 3.3, pagePrintSize.Width / 3.5));
                break;
            case 4:
                CellSize = new Size(Math.Min(pagePrintSize.Width / 2.2, pagePrintSize.Height / 3.2), Math.Min(pagePrintSize.Height / 2.6, pagePrintSize.Width / 3.2));
                break;
            case 6:
                CellSize = new Size(Math.Min(pagePrintSize.Width / 2.2, pagePrintSize.Height / 3.8), Math.Min(pagePrintSize.Height / 3.3, pagePrintSize.Width / 3.8));
                break;
            case 9:
                CellSize = new Size(Math.Min(pagePrintSize.Width / 3.3, pagePrintSize.Height / 5.4), Math.Min(pagePrintSize.Height / 3.3, pagePrintSize.Width / 5.4));
                break;
            default:
                throw new InvalidOperationException();
        }
    }

    public Point[] CellOrigins
    {
        get;
        private set;
    }

    private void CalculatePrintSlideLocation()
    {
        Size slideSize = printSlidesPerPage == 3 ? new Size(CellSize.Width * 2, CellSize.Height) : CellSize;

        double dx = SlidesPerPage_Horz == 1 ? 0 : (ContentRect.Width - SlidesPerPage_Horz * slideSize.Width) / SlidesPerPage_Horz;
        dx = Math.Min(slideSize.Width / 3, dx);

        double dy = SlidesPerPage_Vert == 1 ? 0 : (ContentRect.Height - SlidesPerPage_Vert * slideSize.Height) / SlidesPerPage_Vert;
        dy = Math.Min(slideSize.Height / 2, dy);

        double x = (SlidesPerPage_Horz == 1 ? (ContentRect.Width - slideSize.Width) / 2 : (ContentRect.Width - SlidesPerPage_Horz * (slideSize.Width + dx) + dx) / 2) + ContentRect.Left;
        double y = (SlidesPerPage_Vert == 1 ? (ContentRect.Height - slideSize.Height) / 2 : (ContentRect.Height - SlidesPerPage_Vert * (slideSize.Height + dy) + dy) / 3) + ContentRect.Top;

        CellOrigins = new Point[printSlidesPerPage];
        for (int hor = 0; hor < SlidesPerPage_Horz; hor++)
        {
            for (int ver = 0; ver < SlidesPerPage_Vert; ver++)
            {
                int index = isOrientationPotrait ? hor + ver * SlidesPerPage_Horz :
                    ver + hor * SlidesPerPage_Vert;
                Rect posRect = new Rect(new Point(x + hor * (dx + slideSize.Width), y + ver * (dy + slideSize.Height)),
                    slideSize);
                CellOrigins[index] = posRect.Location;
            }
        }
    }

    private int SlidesPerPage_Horz
    {
        get
        {
            if (printSlidesPerPage < 4)
            {
                return 1;
            }

            if (printSlidesPerPage < 9)
            {
                return 2;
            }

            return 3;
        }
    }

    private int SlidesPerPage_Vert
    {
        get
        {
            return printSlidesPerPage / SlidesPerPage_Horz;
        }
    }

    private Rect ContentRect
    {
        get
        {
            return contentRect;
        }
        set
        {
            contentRect = value;
        }
    }

    private Rect PageSizeRect
    {
        get
        {
            return pageSizeRect;
        }
        set
        {
            pageSizeRect = value;
        }
    }

    public Size CellSize
    {
        get
        {
            return cellSize;
        }
        private set
        {
            cellSize = value;
        }
    }

    public void DrawPages(DrawingContext drawingContext, int slidesPerPage, double slideSpace, int nLine)
    {
        for (int index = 0; index < CellOrigins.Length && index < slidesPerPage; ++index)
        {
            Point location = CellOrigins[index];
            Size size = this.CellSize;
            Rect placeholderRect = new Rect(location, size);

            if (slideSpace != 0)
            {
                drawImage(drawingContext, slideSpace, placeholderRect);
            }

            if (printSlidesPerPage == 3)
            {
                double LineSpace = placeholderRect.Height / nLine;
                Pen threePen = new Pen(Brushes.Black, 1);

                double leftPos = placeholderRect.Left + size.Width + ContentRect.Width / 20;

                for (int i = 0; i < nLine; i++)
                {
                    double YPos = (i + 1) * LineSpace + placeholderRect.Top;

                    drawingContext.DrawLine(
                        threePen,
                        new System.Windows.Point(
                            leftPos,
                            YPos),
                        new System.Windows.Point(
                                ContentRect.Right - ContentRect.Width / 20,
                                YPos));
                }
            }
        }
    }

    private static Rect drawImage(DrawingContext drawingContext, double slideSpace, Rect placeholderRect)
    {
        Rect frameRect = placeholderRect;
        frameRect.Inflate(slideSpace, slideSpace);
        drawingContext.DrawRectangle(Brushes.Black, null, frameRect);

        drawingContext.DrawRectangle(Brushes.White, null, placeholderRect);
        return placeholderRect;
    }

    public Size ContentSize
    {
        get
        {
            return contentSize;
        }
        set
        {
            contentSize = value;
        }
    }
}
