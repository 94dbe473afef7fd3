using System;
using System.Windows.Forms;
using MineTro.Data;

namespace MineTro.GUI.Printing
{
    /// <summary>
    /// The printing dialogs of a map. ConfigurePrinting shows the page setup and keeps what the user
    /// chose (printer, paper, orientation, margins) in the map's print dictionary.
    /// </summary>
    public class NMPrintDialog : IDisposable
    {
        readonly MineTro.Data.PrintDictionary settings;

        public NMPrintDialog(NMMap map)
        {
            settings = MineTro.Data.PrintDictionary.FromDocument(map);
        }

        public void ConfigurePrinting()
        {
            System.Drawing.Printing.PageSettings page = settings.GetPageSettings();
            page.Landscape = settings.MapLandscape;
            page.Margins = settings.MapMargins;
            using (PageSetupDialog dialog = new PageSetupDialog { PageSettings = page })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                settings.ApplyPageSettings(page);
                settings.MapLandscape = page.Landscape;
                settings.MapMargins = page.Margins;
            }
        }

        public void Dispose()
        {
        }
    }
}
