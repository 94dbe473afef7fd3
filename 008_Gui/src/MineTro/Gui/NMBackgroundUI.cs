/*
 * Connects WPF routed commands to an NMBackgroundSettings object reached through an
 * IValueProvider, so that menus and controls can edit a background's color, image, tiling,
 * opacity, offset and size. InitializeCommands attaches a binding for each command to one element.
 * The CanExecute handlers enable a command only when settings are present, and most image commands
 * only when an image is set. Several of them also hand the current value or an undo source back
 * through CommandTool. The Executed handlers read the command parameter and write the matching
 * property of the current settings object.
 */
using MineTro.Utils;
using MineTro.Data;
using System.Windows.Input;
using System;
using MineTro.Wpf;
using System.Windows;
using System.IO;
using System.Drawing;
using MineTro.Utils.Drawing;
using MineTro.Data.Utils;
using Color = System.Drawing.Color;

namespace MineTro.GUI
{
    public class NMBackgroundUI
    {
        /// <summary>
        /// Read on every call rather than cached, so the handlers always act on whatever settings
        /// object the provider returns now.
        /// </summary>
        IValueProvider<NMBackgroundSettings> _data;
        public NMBackgroundUI( IValueProvider<NMBackgroundSettings> data)
	    {
            _data = data;
	    }
        /// <summary>
        /// True only when both the provider and its current value exist; the can-handlers check
        /// this so that disabled commands do not touch a missing settings object.
        /// </summary>
        private bool HasValue
        {
            get
            {
                return _data != null && _data.Value != null;
            }
        }
        public void InitializeCommands(UIElement element)
        {
            element.CommandBindings.Add(new CommandBinding(Commands.SetBackgroundColor, command_SetBackgroundColor_exec, command_SetBackgroundColor_can));
            element.CommandBindings.Add(new CommandBinding(Commands.EmptyBackground, command_EmptyBackground_exec, command_EmptyBackground_can));
            // NoBackgroundColor and NoBackgroundImage reuse EmptyBackground's can-handler, so they
            // are always enabled and register the settings object as the undo source.
            element.CommandBindings.Add(new CommandBinding(Commands.NoBackgroundColor, command_NoBackgroundColor_exec, command_EmptyBackground_can));
            element.CommandBindings.Add(new CommandBinding(Commands.NoBackgroundImage, command_NoBackgroundImage_exec, command_EmptyBackground_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetBackgroundImage, command_SetBackgroundImage_exec, command_SetBackgroundImage_can));
            // One method name serves as both the Executed and the CanExecute handler; the
            // overloads are told apart by their event-argument type. The same holds for the two
            // size commands below.
            element.CommandBindings.Add(new CommandBinding(Commands.SetBackgroundImageTilingMode, command_SetBackgroundImageTilingMode, command_SetBackgroundImageTilingMode));
            element.CommandBindings.Add(new CommandBinding(Commands.SetBackgroundImageOpacity, command_SetBackgroundImageOpacity_exec, command_SetBackgroundImageOpacity_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetBackgroundImageOffsetX, command_SetBackgroundImageOffsetX_exec, command_SetBackgroundImageOffsetX_can));
            element.CommandBindings.Add(new CommandBinding(Commands.SetBackgroundImageOffsetY, command_SetBackgroundImageOffsetY_exec, command_SetBackgroundImageOffsetY_can));

            element.CommandBindings.Add(new CommandBinding(Commands.SetBackgroundImageSize, cmdSetBackgroundImageSize, cmdSetBackgroundImageSize));
            element.CommandBindings.Add(new CommandBinding(Commands.ResetBackgroundImageSize, cmdResetBackgroundImageSize, cmdResetBackgroundImageSize));

        }
        //command handling
        #region SetBackgroundImageSize
        void cmdSetBackgroundImageSize(object sender, ExecutedRoutedEventArgs e)
        {
            object v = e.GetParameter();
            // The parameter must be a boxed SizeF; any other type makes the cast throw.
            _data.Value.ImageSize = (SizeF)v;
        }
        void cmdSetBackgroundImageSize(object sender, CanExecuteRoutedEventArgs e)
        {
            // Besides enabling the command, this reports the current size and registers the
            // settings object as the undo source.
            e.CanExecute = HasValue && _data.Value.Image != null;
            if (e.CanExecute)
            {
                CommandTool.SetValue(e, _data.Value.ImageSize);
                CommandTool.SetUndoSource(e, _data.Value);
            }
        }
        #endregion

        #region ResetBackgroundImageSize
        /// <summary>
        /// The image's own Size replaces any custom ImageSize, so the background shows at the
        /// image's native size.
        /// </summary>
        void cmdResetBackgroundImageSize(object sender, ExecutedRoutedEventArgs e)
        {
            //get original image size
            _data.Value.ImageSize = _data.Value.Image.Size;
        }
        void cmdResetBackgroundImageSize(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasValue && _data.Value.Image != null;
            if (e.CanExecute)
            {
                CommandTool.SetUndoSource(e, _data.Value);
                CommandTool.SetValue(e, _data.Value.ImageSize);
            }
        }
        #endregion

        internal void command_SetBackgroundColor_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object v = e.GetParameter();
            // Parameters that are not a WPF Color are ignored, leaving the current color
            // unchanged.
            if (!(v is System.Windows.Media.Color)) return;
            Color c = ((System.Windows.Media.Color)v).ToColor();
            _data.Value.Color = c;
        }
        internal void command_SetBackgroundColor_can(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValue)
            {
                CommandCanExecuteParameter parameter = e.Parameter as CommandCanExecuteParameter;
                if (parameter != null)
                {
                    var color = _data.Value.Color;
                    // When no color is set, the command source is given White so that a picker
                    // starts from a visible color instead of an empty one.
                    if (color.IsEmpty) color = Color.White;
                    parameter.ReturnValue = color.ToColor();
                }
                e.CanExecute = true;
            }
            else e.CanExecute = false;
        }

        internal void command_EmptyBackground_exec(object sender, ExecutedRoutedEventArgs e)
        {
            // Clears both the color and the image. The two commands below each clear only one of
            // them.
            _data.Value.Color = Color.Empty;
            _data.Value.Image = null;
        }
        internal void command_NoBackgroundColor_exec(object sender, ExecutedRoutedEventArgs e)
        {
            _data.Value.Color = Color.Empty;
        }

        internal void command_NoBackgroundImage_exec(object sender, ExecutedRoutedEventArgs e)
        {
            _data.Value.Image = null;
        }
        internal void command_SetBackgroundImageTilingMode(object sender, ExecutedRoutedEventArgs e)
        {
            object v = e.GetParameter();
            if (v is string)
            {
                // The string must name an ImageTileMode member, for example "CenterTile"; any
                // other name makes Enum.Parse throw.
                _data.Value.ImageTileMode = (ImageTileMode)Enum.Parse(typeof(ImageTileMode), (v as string));
            }
        }
        internal void command_SetBackgroundImageTilingMode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasValue && _data.Value.Image != null;
            if (e.CanExecute)
            {
                object v = CommandTool.GetParameter(e);
                // Each menu item carries its mode name as its parameter. Without a string
                // parameter the item is compared against CenterTile. The item is checked only when
                // its mode equals the current ImageTileMode.
                ImageTileMode mode = ImageTileMode.CenterTile;
                if (v is string)
                {
                    mode = (ImageTileMode)Enum.Parse(typeof(ImageTileMode), (v as string));
                }
                CommandTool.SetValue(e, this._data.Value.ImageTileMode.ToString());
                CommandTool.SetIsChecked(e, _data.Value.ImageTileMode == mode);
            }
        }

        internal void command_SetBackgroundImageOpacity_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object v = e.GetParameter();
            // The UI works in percent and the settings store a fraction: a parameter of 50 becomes
            // an opacity of 0.5.
            _data.Value.ImageOpacity = v.ConvertTo<float>() / 100f;
        }

        internal void command_SetBackgroundImageOffsetX_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object v = e.GetParameter();
            // The whole PointF is replaced and the Y value kept, because a member of a struct
            // returned by a property cannot be assigned. For example, offset (3,4) with parameter
            // 10 becomes (10,4).
            if (v != null) _data.Value.ImageOffset = new PointF(v.ConvertTo<float>(), _data.Value.ImageOffset.Y);
        }
        internal void command_SetBackgroundImageOffsetX_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasValue && _data.Value.Image != null;
            if (e.CanExecute)
            {
                var cparam = e.Parameter as CommandCanExecuteParameter;
                if (cparam != null)
                    cparam.ReturnValue = _data.Value.ImageOffset.X;
            }
        }

        internal void command_SetBackgroundImageOffsetY_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object v = e.GetParameter();
            // Mirrors the X handler: offset (3,4) with parameter 7 becomes (3,7).
            if (v != null) _data.Value.ImageOffset = new PointF(_data.Value.ImageOffset.X, v.ConvertTo<float>());
        }
        internal void command_SetBackgroundImageOffsetY_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasValue && _data.Value.Image != null;
            if (e.CanExecute)
            {
                var cparam = e.Parameter as CommandCanExecuteParameter;
                if (cparam != null)
                    cparam.ReturnValue = _data.Value.ImageOffset.Y;
            }
        }
        internal void command_CanTweakBackgroundImage_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasValue && _data.Value.Image != null;
        }
        /// <summary>
        /// Returns the opacity converted back to percent: a stored 0.25 is reported as 25.
        /// </summary>
        internal void command_SetBackgroundImageOpacity_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasValue && _data.Value.Image != null;
            if (e.CanExecute)
            {
                var cparam = e.Parameter as CommandCanExecuteParameter;
                if (cparam != null)
                    cparam.ReturnValue = _data.Value.ImageOpacity * 100f;
            }
        }


        internal void command_SetBackgroundImage_can(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no parameter the command is enabled.
            if (e.Parameter == null)
            {
                e.CanExecute = true;
                return;
            }
            object v = CommandTool.GetParameter(e);
            // A path is accepted only if the file exists and ImageUtil recognizes it as an image.
            // Parameters that are neither a string nor an Image leave CanExecute at false.
            if (v is string)
            {
                e.CanExecute = File.Exists(v as string) && ImageUtil.IsImage(v as string);
            }
            if (v is System.Drawing.Image)
            {
                e.CanExecute = true;
            }
        }

        internal void command_SetBackgroundImage_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object v = e.GetParameter();
            System.Drawing.Image img = v as System.Drawing.Image;
            // A string parameter is treated as a file path and loaded. An Image is used as it is.
            // Any other value yields null, which clears the image.
            if (v is string)
            {
                img = ImageUtil.GetImage(v as string);
            }
            _data.Value.Image = img;
        }

        internal void command_EmptyBackground_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            // The settings object is registered as the undo source even though the command is
            // always enabled.
            CommandTool.SetUndoSource(e, _data.Value);
        }

    }
}
