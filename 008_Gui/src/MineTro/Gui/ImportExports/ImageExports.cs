/*
 * Exports a map as a PNG or JPEG image, with the format fixed by the export type given to the
 * constructor. For JPEG, the option dialog renders the map once and keeps that bitmap and the
 * chosen quality, so the save reuses them. PNG renders at save time, and each save disposes the
 * bitmap afterwards.
 */
using MineTro.Data;
using MineTro.Data.Utils;
using System.Windows.Forms;
using NScribe;
using System.Drawing;
using System.Drawing.Imaging;

namespace MineTro.GUI.ImportExports
{
    public class ImageExports : NMReader
    {
        private ImageExportType type;
        /// <summary>
        /// Rendered bitmap waiting between the JPEG option dialog and the save; null when none is
        /// pending.
        /// </summary>
        private Bitmap bmp;
        private int quality;
        public ImageExports( ImageExportType iet )
        {
            this.type = iet;
        }

        public ImageExportType Type
        {
            get
            {
                return type;
            }
        }

        public override string TitleSaveDialog
        {
            get
            {
                switch ( type )
                {
                    case ImageExportType.Png:
                        return string.Format( MsgStr.ExportsToXXXFile, "PNG" );
                    case ImageExportType.Jpeg:
                        return string.Format( MsgStr.ExportsToXXXFile, "JPG" );
                }
                // Export types other than PNG and JPEG get no dialog title.
                return null;
            }
        }

        public override DialogResult ShowOptionDialog( NMMap map )
        {

            switch ( type )
            {
                case ImageExportType.Jpeg:
                    // Releases a bitmap left from an earlier dialog that was never saved.
                    if ( bmp != null ) bmp.Dispose();
                    bmp = Map2Image.ToBitmap(map);
                    using ( var dlg = new JpgExportDialog() )
                    {
                        if( dlg.ShowImage( bmp ) == DialogResult.OK )
                        {
                            quality = dlg.Quality;
                            return DialogResult.OK;
                        }
                        // On cancel the preview is dropped, so a later save renders the map
                        // afresh.
                        bmp.Dispose();
                        bmp = null;
                        return DialogResult.Cancel;
                    }
            }
            return base.ShowOptionDialog( map );
        }

        protected override void SaveFile( NMMap map, string filename )
        {
            // PNG exports, or a save with no accepted dialog, render here; quality then keeps its
            // last value, zero if never set.
            if( bmp == null ) bmp = Map2Image.ToBitmap( map );
            try
            {
                switch ( type )
                {
                    case ImageExportType.Jpeg:
                        ImageUtil.SaveJpeg( filename, bmp, quality );
                        break;
                    default:
                        bmp.Save( filename, ImageFormat.Png );
                        break;
                }
            }
            finally
            {
                // Runs even if saving throws, so every export needs a fresh render.
                bmp.Dispose();
                bmp = null;
            }
        }

        public override string OpenFileFilter
        {
            get
            {
                switch ( type )
                {
                    case ImageExportType.Jpeg:
                        return "*.jpg|*.jpg";
                    default:
                        return "*.png|*.png";
                }
            }
        }
    }
}
