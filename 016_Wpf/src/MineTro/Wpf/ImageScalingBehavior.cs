/*
 * Attached property that, when set to UIIcon on an Image, resizes the Image once from the bitmap
 * frame's pixel size and DPI and the DpiHelper system DPI values. All the work happens in the
 * property-changed callback. It therefore runs only when the value changes, and not when the
 * Source changes later. An explicit Width or Height on the Image replaces the pixel size as the
 * base, and which dimensions get rescaled depends on which of them were set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MineTro.Wpf
{
    /// <summary>
    /// DPI を考慮した ImageSource の拡大、縮小 を行えるように 
    /// <see cref="Image"/> のビヘイビアを実装する
    /// </summary>
    public static class ImageScalingBehavior
    {
        #region 公開定義

        /// <summary>
        /// ビヘイビア定義
        /// </summary>
        public enum ImageScalingMode
        {
            /// <summary>
            /// 拡大縮小処理を実装しない
            /// </summary>
            Default,

            /// <summary>
            /// アイコンと判断して拡大縮小を行う
            /// </summary>
            UIIcon,
        }

        #endregion

        #region 公開フィールド

        /// <summary>
        /// ImageScalingBehaviorプロパティ
        /// </summary>
        public static readonly DependencyProperty 
            ImageScalingBehaviorProperty = DependencyProperty.RegisterAttached(
            "ImageScalingBehavior",             // プロパティ名
            typeof(ImageScalingMode),           // 値の型
            typeof(ImageScalingBehavior),       // 所有者の型
            new FrameworkPropertyMetadata(
                ImageScalingMode.Default,       // 値が指定されていないときに使われる値
                OnImageScalingBehaviorPropertyChanged));    // 値が変更されたときに呼ばれる delegate
            
        #endregion

        #region 公開メソッド
        /// <summary>
        /// 添付プロパティである ImageScalingBehaviorProperty の値の取得を行う
        /// </summary>
        /// <param name="obj">ImageScalingBehaviorPropertyを操作したいオブジェクト</param>
        public static ImageScalingMode GetImageScalingBehavior(DependencyObject obj)
        {
            return (ImageScalingMode)obj.GetValue(ImageScalingBehaviorProperty);
        }

        /// <summary>
        /// 添付プロパティである ImageScalingBehaviorProperty の値の設定を行う
        /// </summary>
        /// <param name="obj">ImageScalingBehaviorPropertyを操作したいオブジェクト</param>
        /// <param name="value">設定したい値</param>
        public static void SetImageScalingBehavior(DependencyObject obj, ImageScalingMode value)
        {
            obj.SetValue(ImageScalingBehaviorProperty, value);
        }

        #endregion

        #region privateメソッド

        /// <summary>
        /// 添付プロパティの値が変更されたときによぶ
        /// </summary>
        /// <param name="sender">イベントの発生もと</param>
        /// <param name="e">イベントひきsかい</param>
        private static void OnImageScalingBehaviorPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Image xamlImage = sender as Image;
            if(xamlImage != null)
            {
                // Only a change to UIIcon does anything; switching back to Default leaves the
                // adjusted Width and Height in place.
                if(object.Equals(e.NewValue, ImageScalingMode.UIIcon))
                {
                    Image xamlImage2 = sender as Image;
                    // Source must already be a BitmapFrame when the value changes; any other image
                    // source, or no source yet, is logged and skipped.
                    BitmapFrame prop = xamlImage2.Source as BitmapFrame;
                    if (prop == null)
                    {
                        MineTro.Utils.Logging.Logger.Shared.Log(Utils.Logging.LogSeverity.Warning, "Call OnImageScalingBehaviorPropertyChanged(). Bitmap Frame is null.", prop);
                        return;
                    }
                    // dpiを考慮して拡大縮小する
                    xamlImage.SnapsToDevicePixels = true;

                    // ビットマップの高さ、幅
                    double frameWidth = prop.PixelWidth;
                    double frameHeight = prop.PixelHeight;

                    // 高さ、幅を調整するかどうか
                    bool adjastHeight = true;
                    // Both flags start true. When only Width or only Height is set, the other flag
                    // is cleared so that dimension stays unset. When neither is set, both
                    // dimensions come from the pixel size.
                    bool adjastWidth = true;

                    // 高さ、幅が未定義だったらビットマップの大きさを基準に調整する
                    if(!double.IsNaN(xamlImage.Width) || !double.IsNaN(xamlImage.Height))
                    {
                        // 幅高が定義されている場合
                        if(!double.IsNaN(xamlImage.Width) && !double.IsNaN(xamlImage.Height))
                        {
                            // 優先的に高さ、幅を変更
                            frameWidth = xamlImage.Width;
                            frameHeight = xamlImage.Height;

                            // 幅だけが定義されている場合
                        }else if(!double.IsNaN(xamlImage.Width))
                        {
                            frameWidth = xamlImage.Width;
                            // 高さは調整しない
                            adjastHeight = false;
                        }else
                        {
                            // 高さだけ定義されている場合
                            frameHeight = xamlImage.Height;
                            // 幅は調整しない
                            adjastWidth = false;
                        }
                    }

                    if(adjastWidth)
                    {
                        // Example: a 32-pixel frame at 96 DPI with SystemDpiX of 144 gives 32 /
                        // 144 * 96 = 21.33 units; an explicit Width of 32 is rescaled the same
                        // way.
                        xamlImage.Width = frameWidth / DpiHelper.SystemDpiX * prop.DpiX;
                    }
                    if(adjastHeight)
                    {
                        xamlImage.Height = frameHeight / DpiHelper.SystemDpiY * prop.DpiY;
                    }
                }
            }
        }

        #endregion
    }

   
}
