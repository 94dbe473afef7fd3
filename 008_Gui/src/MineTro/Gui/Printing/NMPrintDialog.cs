using System;
using System.Windows.Forms;
using MineTro.Data;

namespace MineTro.GUI.Printing
{
    /// <summary>
    /// The printing dialogs of a map, over a print document that holds the map. The page setup keeps
    /// what the user chose (printer, paper, orientation, margins) in the map's print dictionary;
    /// printing and the preview take the map's print settings from there.
    /// </summary>
    public class NMPrintDialog : IDisposable
    {
        readonly MineTro.Data.PrintDictionary settings;
        readonly NMPrintDocument document = new NMPrintDocument();
        readonly NMMapPrintElement element = new NMMapPrintElement();

        public NMPrintDialog(NMMap map)
        {
            settings = MineTro.Data.PrintDictionary.FromDocument(map);
            element.Map = map;
            document.DocumentName = map.MapName;
            document.AddElement(element);
        }

        void ApplySettings()
        {
            document.PageSettings = settings.GetPageSettings();
            element.PageLayout.PrintBackground = settings.MapPrintBackground;
            element.PageLayout.PrintNoText = settings.MapPrintNoText;
            element.PageLayout.Landscape = settings.MapLandscape;
            element.PageLayout.PrintMargins = settings.MapMargins;
            element.ApplyPageSettings(document.PageSettings);
        }

        public void ConfigurePrinting()
        {
            ApplySettings();
            using (PageSetupDialog dialog = new PageSetupDialog { PageSettings = document.PageSettings })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                settings.ApplyPageSettings(dialog.PageSettings);
                settings.MapLandscape = dialog.PageSettings.Landscape;
                settings.MapMargins = dialog.PageSettings.Margins;
            }
        }

        public void PrintDocument()
        {
            ApplySettings();
            using (PrintDialog dialog = new PrintDialog { Document = document, UseEXDialog = true })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    document.Print();
            }
        }

        public void QuickPrintDocument()
        {
            ApplySettings();
            document.Print();
        }

        public void PreviewDocument()
        {
            ApplySettings();
            using (PrintPreviewDialog dialog = new PrintPreviewDialog { Document = document })
                dialog.ShowDialog();
        }

        public void Dispose()
        {
            document.Dispose();
        }
    }
}
