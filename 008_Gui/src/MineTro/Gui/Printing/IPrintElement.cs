/*
 * Disposable printable element: Reset and MoveMext step through it, two methods draw each page,
 * and the others adapt it to page settings and hard margins.
 */
using System;
using System.Drawing.Printing;

namespace MineTro.GUI.Printing {
    public interface IPrintElement : IDisposable {

        void Reset();
        bool MoveMext();        
        void PrintPageBackground(PrintPageEventArgs e);
        void PrintPage(PrintPageEventArgs e);
        void ApplyPageSettings(PageSettings page);
        bool IsPrintingOutsideHardMargin(PageSettings page);
        void CropMarginByHardMargin(PageSettings page);
    }
}
