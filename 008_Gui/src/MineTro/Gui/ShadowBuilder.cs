using System;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing;


namespace MineTro.GUI
{
    public class ShadowBuilder : IDisposable
    {
        Bitmap canvas;

        public void Dispose()
        {
            if (canvas != null)
                canvas.Dispose();
        }

        public Graphics CreateGraphics(Size size)
        {
            return CreateGraphics(size.Width, size.Height);
        }

        public Graphics CreateGraphics(SizeF size)
        {
            Size s = Size.Round(size);
            return CreateGraphics(s.Width, s.Height);
        }

        public Graphics CreateGraphics(int width, int height)
        {
            
                if (canvas != null)
                    canvas.Dispose();

               canvas = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
                return Graphics.FromImage(canvas);
           
        }

        public void DrawShadow(Graphics g, Point location, Size offset, float blurRadius, Color color)
        {
            DrawShadow(g, (PointF)location, (SizeF)offset, blurRadius, color);
        }

        public void DrawShadow(Graphics g, PointF location, SizeF offset, float blurRadius, Color color)
        {
 
        }


        public static float Gauss( float x, float middle, float width )

       { 
          if ( width == 0 ) 
              return 1f;
                     
          double m = -1.0 / width * (( middle - x ) * ( middle - x ));
          return (float)Math.Pow(1.5, m );
       }

        /// <summary> 
        /// Apply a blur to the bitmap.
        /// </summary>
        /// <param name="bmp">Source bitmap, parameter is changed.</param>
        /// <param name="radius">Blur radius.</param>
        public static void Blur( Bitmap bmp, float radius )
        {
          int r = (int)Math.Round( radius );   
          Blur( bmp, r, r );
        }

       public static void Blur( Bitmap bmp, int horz, int vert)
       {
          // avoid accessing the same bitmap in read and write mode, so make a copy
          using ( FastBitmap pbbmp = new FastBitmap(bmp) ) 
                  using ( FastBitmap tmpbmp = (FastBitmap)pbbmp.Clone() )
                  {
             pbbmp.Lock();

             tmpbmp.Lock();
          
             float fsum, h, v;

                  //horizontal pass
                  float[] horzMatrix = new float[ horz * 2 + 1 ]; 
                  for (int x=0; x < horz*2 + 1; x++)
                  {
                      h = Gauss( - horz + x, 0f,  horz );
                      horzMatrix[x] = h;
                  }

                  for (int y=0; y < pbbmp.Height; y++)
                  {
                      for (int x=0; x < pbbmp.Width; x++)
                      {
                          double sumr = 0, sumg = 0, sumb = 0, suma= 0;  
                          fsum = 0;

                          for (int i=0; i<horz*2 + 1; i++)
                          {
                             int xi = x - (horz-i);
                             if ( xi < 0 )
                             {
                                 i = i + (-xi);

                                 xi = 0;
                             }

                              if (xi > pbbmp.Width - 1 )
                                  break;

                             Color c = pbbmp.GetPixel(xi, y);

                              sumr += (((double)c.R) * horzMatrix[i]/255.0) * c.A;
                              sumg += (((double)c.G) * horzMatrix[i]/255.0) * c.A;
                              sumb += (((double)c.B) * horzMatrix[i]/255.0) * c.A;
                              suma += ((double)c.A) * horzMatrix[i];

                              fsum += horzMatrix[i];
                          }

                          sumr = suma > 0 ? sumr * 255.0 / suma : 0;
                          sumg = suma > 0 ? sumg * 255.0 / suma : 0;
                          sumb = suma > 0 ? sumb * 255.0 / suma : 0;
                          suma /= fsum;  

                          byte bsumr = (byte)Math.Round(sumr);
                          byte bsumg = (byte)Math.Round(sumg);
                          byte bsumb = (byte)Math.Round(sumb);
                          byte bsuma = (byte)Math.Round(suma);

                          if (bsumr > 255) 
                              bsumr=255;

                          if (bsumg > 255) 
                              bsumg=255;

                          if (bsumb > 255) 
                              bsumb=255;

                          if (bsuma > 255) 
                              bsuma=255;

                          tmpbmp.SetPixel(x,y,Color.FromArgb(bsuma, bsumr, bsumg, bsumb) );
                      }
                  }    

                  //vertical pass
                  float[] vertMatrix = new float[ vert * 2 + 1 ]; 

                   for (int x=0; x < vert*2 + 1; x++)
                  {
                      v = Gauss( - vert + x, 0f,  vert );
                      vertMatrix[x] = v;
                  }

                  for (int x=0; x < pbbmp.Width; x++)
                  {
                      for (int y=0; y < pbbmp.Height; y++)
                      {
                          double sumr = 0, sumg = 0, sumb = 0, suma = 0;

                          fsum = 0;  

                          for ( int i=0; i<vert*2 + 1; i++ )
                          {
                             int yi = y - (vert-i);
                             
                              if ( yi < 0 )
                             {
                                 i = i + (-yi);

                                 yi = 0;
                             }

                              if (yi > pbbmp.Height - 1 )
                                  break;
                             
                             Color c = tmpbmp.GetPixel(x, yi);

                              sumr += (((double)c.R) * vertMatrix[i]/255.0) * c.A; 
                              sumg += (((double)c.G) * vertMatrix[i]/255.0) * c.A; 
                              sumb += (((double)c.B) * vertMatrix[i]/255.0) * c.A;
                              suma += ((double)c.A) * vertMatrix[i]; 

                              fsum += vertMatrix[i];
                          }

                          sumr = suma > 0 ? sumr * 255.0 / suma : 0;
                          sumg = suma > 0 ? sumg * 255.0 / suma : 0;
                          sumb = suma > 0 ? sumb * 255.0 / suma : 0;
                          suma /= fsum;   

                          byte bsumr = (byte)Math.Round(sumr);
                          byte bsumg = (byte)Math.Round(sumg);
                          byte bsumb = (byte)Math.Round(sumb);
                          byte bsuma = (byte)Math.Round(suma);

                          if (bsumr > 255) 
                              bsumr=255;

                          if (bsumg > 255) 
                              bsumg=255;

                          if (bsumb > 255) 
                              bsumb=255;

                          if (bsuma > 255) 
                              bsuma=255;

                          pbbmp.SetPixel(x,y,Color.FromArgb(bsuma, bsumr, bsumg, bsumb));
                      }
                  }

              tmpbmp.Dispose();
             
              pbbmp.Unlock();
          }
      }


 

       private class FastBitmap : IDisposable, ICloneable
       {
        internal Bitmap _bitmap;
        private System.Drawing.Imaging.BitmapData _bitmapData;
        private bool owner = true;
        private int width = -1;
        private int height = -1;

        /// <summary> 
        /// Initializes a new instance of the FastBitmap class with the specified size and format.
        /// </summary>
        /// <param name="width">New fast bitmap width.</param>
        /// <param name="height">New fast bitmap height.</param>
        /// <param name="fmt">Fast bitmap pixel format.</param>
        public FastBitmap(int width, int height, System.Drawing.Imaging.PixelFormat fmt)
        {
            _bitmap = new System.Drawing.Bitmap(width, height, fmt);
        }

        /// <summary> 
        /// Initializes a new instance of the FastBitmap class with the specified file.
        /// </summary>
        /// <param name="filename">The file name.</param>
        public FastBitmap(string filename)
        {
            _bitmap = new System.Drawing.Bitmap(filename);
        }

        /// <summary> 
        /// Initializes a new instance of the FastBitmap class from a bitmap.
        /// </summary>
        /// <param name="image">The bitmap.</param>
        public FastBitmap(Bitmap image)
        {
            owner = false;
            _bitmap = image;
        }

        ~FastBitmap()
        {
            Dispose(false);
        }

        /// <summary>
        /// Implements IDisposable::Dispose.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Dispose of object resources.
        /// </summary>
        /// <param name="disposing">Indicates whether object is disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            Unlock();

            if (disposing && owner)
            {
                _bitmap.Dispose();
            }
        }

        /// <summary>
        /// Prevent creation of uninitialized objects of this type.
        /// </summary>
        private FastBitmap()
        {
        }

        public object Clone()
        {
            FastBitmap other = new FastBitmap();
            other._bitmap = (Bitmap) this._bitmap.Clone();
 
            return other;
        }

        #region FastBitmap Methods
        /// <summary>
        /// Width of the bitmap.
        /// </summary>
        public int Width
        {
            get
            {
                if (width < 0)
                    width = _bitmap.Width;
                return width;
            }
        }

        /// <summary>
        /// Height of the bitmap.
        /// </summary>
        public int Height
        {
            get
            {
                if (height < 0)
                    height = _bitmap.Height;
                return height;
            }
        }

        /// <summary>
        /// Lock the bitmap bits for reading and writing. Always pair with Unlock().
        /// </summary>
        public void Lock()
        {
            _bitmapData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, _bitmap.PixelFormat);
        }

        /// <summary>
        /// Get the color of the specified pixel. Don't forget to Lock. 
        /// </summary>
        /// <param name="x">X-coordinate of the pixel.</param>
        /// <param name="y">Y-coordinate of the pixel.</param>
        /// <returns>The pixel color.</returns>
        public unsafe Color GetPixel(int x, int y)
        {
            if (_bitmapData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                byte* pPixel = (byte*)_bitmapData.Scan0 + (y * _bitmapData.Stride) + (x * 4);
                return Color.FromArgb(pPixel[3], pPixel[2], pPixel[1], pPixel[0]);
            }
            else if (_bitmapData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                byte* pPixel = (byte*)_bitmapData.Scan0 + (y * _bitmapData.Stride) + (x * 3);
                return Color.FromArgb(pPixel[2], pPixel[1], pPixel[0]);
            }
            return Color.Empty;
        }

        /// <summary>
        /// Set the color of the specified pixel. Don't forget to Lock. 
        /// </summary>
        /// <param name="x">X-coordinate of the pixel.</param>
        /// <param name="y">Y-coordinate of the pixel.</param>
        /// <param name="c">Pixel color.</param>
        public unsafe void SetPixel(int x, int y, Color c)
        {
            if (_bitmapData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                byte* pPixel = (byte*)(void*)_bitmapData.Scan0 + (y * _bitmapData.Stride) + (x * 4);

                *(pPixel + 0) = c.B;
                *(pPixel + 1) = c.G;
                *(pPixel + 2) = c.R;
                *(pPixel + 3) = c.A;
            }
            else if (_bitmapData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                byte* pPixel = (byte*)(void*)_bitmapData.Scan0 + (y * _bitmapData.Stride) + (x * 3);

                *(pPixel + 0) = c.B;
                *(pPixel + 1) = c.G;
                *(pPixel + 2) = c.R;
            }
        }

        /// <summary>
        /// Copy portion of this image to another image.
        /// </summary>
        /// <param name="bitmap">The FastBitmap destination image of the copy.</param>
        /// <param name="destx">X-coordinate of the copy destination.</param>
        /// <param name="desty">Y-coordinate of the copy destination.</param>
        /// <param name="srcx">X-coordinate of source rectangle to be copied.</param>
        /// <param name="srcy">Y-coordinate of source rectangle to be copied.</param>
        /// <param name="width">The width of the source rectangle to be copied.</param>
        /// <param name="height">The height of the source rectangle to be copied.</param>
        public void CopyTo(FastBitmap bitmap, int destx, int desty, int srcx, int srcy, int width, int height)
        {
            try
            {
                this.Lock();
                bitmap.Lock();
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = this.GetPixel(srcx + x, srcy + y);
                        bitmap.SetPixel(destx + x, desty + y, c);
                    }
                }
            }
            finally
            {
                this.Unlock();
                bitmap.Unlock();
            }
        }

        /// <summary>
        /// Get the gray intensity of the pixel in the grayscale. Don't forget to Lock. 
        /// </summary>
        /// <param name="x">X-coordinate of the pixel.</param>
        /// <param name="y">Y-coordinate of the pixel.</param>
        /// <returns>The pixel gray intensity.</returns>
        public byte GetIntensity(int x, int y)
        {
            Color c = GetPixel(x, y);
            return (byte)(c.R * 0.3 + c.G * 0.59 + c.B * 0.11 + .5);
        }

        /// <summary>
        /// Unlock the fast bitmap. Always pair with Lock(). 
        /// </summary>
        public void Unlock()
        {
            if (_bitmapData != null)
            {
                _bitmap.UnlockBits(_bitmapData);
                _bitmapData = null;
            }
        }

        /// <summary>
        /// Save the fast bitmap into a file.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <param name="format">The image format.</param>
        public void Save(string filename, System.Drawing.Imaging.ImageFormat format)
        {
            _bitmap.Save(filename, format);
        }

        /// <summary>
        /// Save the fast bitmap into a file using automatic file type detection based on the extension.
        /// </summary>
        /// <param name="filename">The file name.</param>
        public void Save(string filename)
        {
            _bitmap.Save(filename);
        }
        #endregion
       }

    }
}
