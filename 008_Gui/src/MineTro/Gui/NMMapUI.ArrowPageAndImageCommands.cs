using System;
using System.Collections.Generic;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Input;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.GUI.Plugins;
using MineTro.GUI.Printing;
using MineTro.Utils;
using MineTro.Wpf;
using PowerGui.Text;

namespace MineTro.GUI
{
	public partial class NMMapUI : IDisposable, IUndoSource, IValueProvider<NMBackgroundSettings>
	{
		#region Commands

		#region Preview mode

		public bool IsPreviewing
		{
			get { return _isPreviewing; }
			private set
			{
				if (_isPreviewing == value)
					return;

				_isPreviewing = value;

				if (isPreviewingChanged != null)
					isPreviewingChanged(this, EventArgs.Empty);
			}
		}

		EventHandler isPreviewingChanged;
		public event EventHandler IsPreviewingChanged
		{
			add { isPreviewingChanged += value; }
			remove { isPreviewingChanged -= value; }
		}
		
		private void cmd_PreviewMode(object sender, ExecutedRoutedEventArgs e)
		{
			IsPreviewing = (bool)CommandTool.GetParameter(e);
		}

		private void cmd_PreviewMode(object sender, CanExecuteRoutedEventArgs e)
		{
			CommandTool.SetCanExecute(e, true);
			CommandTool.SetValue(e, e.Source as IInputElement);
		}
		#endregion

		#region Arrow commands

		private void cmd_EndArrowLength(object sender, CanExecuteRoutedEventArgs e)
		{
			cmd_ArrowFloatXX(sender, e, ll => ll.EndArrowLength, ll => ll.EndArrowStyle, NMPreferences.Instance.LinkLineEndArrowLength);
		}

		private void cmd_EndArrowLength(object sender, ExecutedRoutedEventArgs e)
		{
			cmd_ArrowFloatXX(sender, e, (ll, val) => ll.EndArrowLength = val, ll => ll.EndArrowStyle);
		}

		private void cmd_EndArrowWidth(object sender, CanExecuteRoutedEventArgs e)
		{
			cmd_ArrowFloatXX(sender, e, ll => ll.EndArrowWidth, ll => ll.EndArrowStyle, NMPreferences.Instance.LinkLineEndArrowWidth);
		}

		private void cmd_EndArrowWidth(object sender, ExecutedRoutedEventArgs e)
		{
			cmd_ArrowFloatXX(sender, e, (ll, val) => ll.EndArrowWidth = val, ll => ll.EndArrowStyle);
		}

		private void cmd_StartArrowLength(object sender, CanExecuteRoutedEventArgs e)
		{
			cmd_ArrowFloatXX(sender, e, ll => ll.StartArrowLength, ll => ll.StartArrowStyle, NMPreferences.Instance.LinkLineStartArrowLength);
		}

		private void cmd_StartArrowLength(object sender, ExecutedRoutedEventArgs e)
		{
			cmd_ArrowFloatXX(sender, e, (ll, val) => ll.StartArrowLength = val, ll => ll.StartArrowStyle);
		}

		private void cmd_StartArrowWidth(object sender, CanExecuteRoutedEventArgs e)
		{
			cmd_ArrowFloatXX(sender, e, ll => ll.StartArrowWidth, ll => ll.StartArrowStyle, NMPreferences.Instance.LinkLineStartArrowWidth);
		}

		private void cmd_StartArrowWidth(object sender, ExecutedRoutedEventArgs e)
		{
			cmd_ArrowFloatXX(sender, e, (ll, val) => ll.StartArrowWidth = val, ll => ll.StartArrowStyle);
		}

		private void cmd_ArrowFloatXX(object sender, CanExecuteRoutedEventArgs e, Converter<NMLinkLine, float> getvalue, Converter<NMLinkLine, LinkLineArrowStyle> getarrow, float defaultval)
		{
			var value2set = CommandTool.GetParameter(e);

			var need_val = defaultval;
			if (value2set is IConvertible)
				need_val = NumericConverter.ConvertTo<float>(value2set);

			bool all_yes;
			float val;
			bool oneval = CollectionHelper<NMGraphic>.AreAllSameValue(LogicalSelectedGraphics, gr => (gr is NMLinkLine) && getarrow((NMLinkLine) gr) != LinkLineArrowStyle.None, out all_yes,
			                                                      gr => getvalue((NMLinkLine) gr),
			                                                      (f1, f2) => (Math.Abs(f1 - f2) < 1) ? 0 : 1, out val);
			if (!oneval)
				val = defaultval;

			e.CanExecute = all_yes;
			if (e.CanExecute)
			{
				CommandTool.SetUndoSource(e, Map);
				CommandTool.SetIsChecked(e, oneval && Math.Abs(need_val - val) < 1);
				CommandTool.SetValue(e, val);
			}
		}

		private void cmd_ArrowFloatXX(object sender, ExecutedRoutedEventArgs e, Action2<NMLinkLine, float> setvalue, Converter<NMLinkLine, LinkLineArrowStyle> getarrow)
		{
			var value2set = CommandTool.GetParameter(e);

			float val = 0;
			if (value2set is IConvertible)
				val = NumericConverter.ConvertTo<float>(value2set);
			else
				return;

			using (UndoManager.BeginGroup(Map))
			{
				foreach (NMGraphic gr in GraphicsSelection)
				{
					if (gr is NMLinkLine && getarrow((NMLinkLine) gr) != LinkLineArrowStyle.None)
						setvalue((NMLinkLine)gr, val);
				}
			}
		}

		private void cmd_EndArrowStyle(object sender, CanExecuteRoutedEventArgs e)
		{
			var value2set = CommandTool.GetParameter(e);

			var need_val = LinkLineArrowStyle.None;
			if (value2set is LinkLineArrowStyle)
				need_val = (LinkLineArrowStyle)value2set;

			bool all_yes;
			LinkLineArrowStyle val;
			bool allth_the_same = CollectionHelper<NMGraphic>.AreAllSameValue(LogicalSelectedGraphics, gr => (gr is NMLinkLine), out all_yes,
			                                                              gr => ((NMLinkLine) gr).EndArrowStyle, out val);
			if (!allth_the_same)
				val = LinkLineArrowStyle.None;

			e.CanExecute = all_yes;
			if (e.CanExecute)
			{
				CommandTool.SetUndoSource(e, Map);
				CommandTool.SetIsChecked(e, allth_the_same && value2set is LinkLineArrowStyle && need_val == val);
				CommandTool.SetValue(e, val);
			}
		}

		private void cmd_EndArrowStyle(object sender, ExecutedRoutedEventArgs e)
		{
			var value2set = CommandTool.GetParameter(e);

			LinkLineArrowStyle val = LinkLineArrowStyle.None;
			if (value2set is LinkLineArrowStyle)
				val = (LinkLineArrowStyle)value2set;
			else
				return;

			using (UndoManager.BeginGroup(Map))
			{
				foreach (NMGraphic gr in GraphicsSelection)
				{
					if (gr is NMLinkLine)
						((NMLinkLine) gr).EndArrowStyle = val;
				}
			}
		}

		private void cmd_StartArrowStyle(object sender, CanExecuteRoutedEventArgs e)
		{
			var value2set = CommandTool.GetParameter(e);

			var need_val = LinkLineArrowStyle.None;
			if (value2set is LinkLineArrowStyle)
				need_val = (LinkLineArrowStyle)value2set;

			bool all_yes;
			LinkLineArrowStyle val;
			bool allth_the_same = CollectionHelper<NMGraphic>.AreAllSameValue(LogicalSelectedGraphics, gr => (gr is NMLinkLine), out all_yes,
			                                                              gr => ((NMLinkLine) gr).StartArrowStyle, out val);
			if (!allth_the_same)
				val = LinkLineArrowStyle.None;

			e.CanExecute = all_yes;
			if (e.CanExecute)
			{
				CommandTool.SetUndoSource(e, Map);
				CommandTool.SetIsChecked(e, allth_the_same && value2set is LinkLineArrowStyle && need_val == val);
				CommandTool.SetValue(e, val);
			}
		}

		private void cmd_StartArrowStyle(object sender, ExecutedRoutedEventArgs e)
		{
			var value2set = CommandTool.GetParameter(e);

			LinkLineArrowStyle val = LinkLineArrowStyle.None;
			if (value2set is LinkLineArrowStyle)
				val = (LinkLineArrowStyle)value2set;
			else
				return;

			using (UndoManager.BeginGroup(Map))
			{
				foreach (NMGraphic gr in GraphicsSelection)
				{
					if (gr is NMLinkLine)
						((NMLinkLine) gr).StartArrowStyle = val;
				}
			}
		}
		#endregion

		#region Paging methods

		private void cmd_PageSetup(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Map != null;
		}
		private void cmd_PageSetup(object sender, ExecutedRoutedEventArgs e)
		{
			using (NMPrintDialog pd = new NMPrintDialog(Map))
				pd.ConfigurePrinting();
		}
		#endregion

		#region cmdPageOrientation
		private void cmdPageOrientation(object sender, ExecutedRoutedEventArgs e)
		{
			var val = CommandTool.GetParameter(e);
			if (val is string && Map != null)
			{
				var newpo = (PageOrientation)Enum.Parse(typeof(PageOrientation), (string)val);
				switch (newpo)
				{
					case PageOrientation.Portrait:
						Map.PrintSetupDictionary.MapLandscape = false;
						break;
					case PageOrientation.Landscape:
					default:
						Map.PrintSetupDictionary.MapLandscape = true;
						break;
				}
			}
		}

		private void cmdPageOrientation(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Map != null;

			if (e.CanExecute)
			{
				var mypo = Map.PrintSetupDictionary.MapLandscape ? PageOrientation.Landscape : PageOrientation.Portrait;
				var specpo = mypo.ToString();
				CommandTool.SetValue(e, specpo);

				var val = CommandTool.GetParameter(e);
				if (val is string)
					CommandTool.SetIsChecked(e, specpo == (string)val);

				CommandTool.SetUndoSource(e, Map);
			}
		}
		#endregion

		#region cmdSetRainbowColorAngle
		private void cmdSetRainbowColorAngle(object sender, ExecutedRoutedEventArgs e)
		{
			var value = CommandTool.GetParameter(e);
			if (value is IConvertible && Map != null)
				Map.RainbowAngle = (float) Geometry.ToRadians(NumericConverter.ConvertTo<double>(value));
		}

		private void cmdSetRainbowColorAngle(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Map != null && Map.GraphicColoringMode == GraphicColoringMode.Rainbow;

			if (e.CanExecute)
			{
				CommandTool.SetValue(e, Geometry.ToDegres(Map.RainbowAngle));
				CommandTool.SetUndoSource(e, Map);
			}
		}
		#endregion

		#region cmdSetRainbowSaturation
		private void cmdSetRainbowSaturation(object sender, ExecutedRoutedEventArgs e)
		{
			var value = CommandTool.GetParameter(e);
			if (value is IConvertible && Map != null)
				Map.RainbowSaturation = NumericConverter.ConvertTo<float>(value) / 100f;
		}

		private void cmdSetRainbowSaturation(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (Map != null && Map.GraphicColoringMode == GraphicColoringMode.Rainbow);

			if (e.CanExecute)
			{
				CommandTool.SetValue(e, Map.RainbowSaturation * 100f);
				CommandTool.SetUndoSource(e, Map);
			}
		}
		#endregion

		#region cmdSetGraphicColoringMode
		private void cmdSetGraphicColoringMode(object sender, ExecutedRoutedEventArgs e)
		{
			var value = CommandTool.GetParameter(e);

			GraphicColoringMode nv = Map.GraphicColoringMode;
			if (value is GraphicColoringMode)
				nv = (GraphicColoringMode) value;
			else
			{
				nv = EnumHelper<GraphicColoringMode>.NextValueInSet(nv, GraphicColoringMode.Fixed, GraphicColoringMode.Rainbow);
			}

			Map.GraphicColoringMode = nv;
		}

		private void cmdSetGraphicColoringMode(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Map != null;

			if (e.CanExecute)
			{
				CommandTool.SetValue(e, Map.GraphicColoringMode);
				CommandTool.SetIsChecked(e, Equals(Map.GraphicColoringMode, CommandTool.GetParameter(e)));
				CommandTool.SetUndoSource(e, Map);
			}
		}
		#endregion

		#region command_SetReflection

		private void command_SetReflection_exec(object sender, ExecutedRoutedEventArgs e)
		{
			var b = CommandTool.GetParameter(e);
			if (!(b is string))
				return;

			float val_h, val_o;

			var inp_vals = (b as string).Split(';');
			if (inp_vals.Length != 2)
				return;

			val_h = float.Parse(inp_vals[0]);
			val_o = float.Parse(inp_vals[1]);

			using (UndoManager.BeginGroup())
			{
				foreach (NMGraphic gr in LogicalSelectedGraphics)
				{
					if (gr.CanHaveReflection)
					{
						gr.ReflectionRelativeHeight = val_h;
						gr.ReflectionOffset = val_o;
					}
				}
			}
		}

		private void command_SetReflection_can(object sender, CanExecuteRoutedEventArgs e)
		{
			var p = CommandTool.GetParameter(e);
			CommandTool.SetUndoSource(e, this);

			bool p_invalid = false;
			if (p is string)
			{
				var inp_vals = (p as string).Split(';');
				if (inp_vals.Length == 2)
				{
					float val_h, val_o;
					if (!float.TryParse(inp_vals[0], out val_h) || !float.TryParse(inp_vals[1], out val_o))
						p_invalid = true;
				}
			}

			if (!p_invalid && HasGraphicSelection)
			{
				var gr = Array.Find(LogicalSelectedGraphics, g => g.CanHaveReflection);
				e.CanExecute = (gr != null);
			}
		}
		#endregion

		#region command_SetImageOpacity

		private void command_SetImageOpacity_exec(object sender, ExecutedRoutedEventArgs e)
		{
			var b = CommandTool.GetParameter(e);
			if (!(b is double))
				return;

			var opacity = (float)(double) b;
			opacity /= 100;
			foreach (NMGraphic gr in LogicalSelectedGraphics)
			{
 				if (!string.IsNullOrEmpty(gr.ImageFilename))
					gr.ImageOpacity = opacity;
			}
		}

		private void command_SetImageOpacity_can(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasGraphicSelection)
			{
				var grs = Array.FindAll(LogicalSelectedGraphics, gr => !string.IsNullOrEmpty(gr.ImageFilename));
 				e.CanExecute = grs != null && grs.Length > 0;

 				if (e.CanExecute)
 				{
 					float the_same;
 					bool result = CollectionHelper<NMGraphic>.AreAllSameValue(grs, gr => gr.ImageOpacity, out the_same);
 					if (result)
 						CommandTool.SetValue(e, the_same * 100d);
 					CommandTool.SetMinMax(e, 0, 100);
 				}
			}
		}
		#endregion
		#region command_SetEnclosedImageLayoutMode

		private void command_SetEnclosedImageLayoutMode_exec(object sender, ExecutedRoutedEventArgs e)
		{
			var b = CommandTool.GetParameter(e);
			if (!(b is EnclosedImageLayoutMode))
				return;

			var mode = (EnclosedImageLayoutMode)b;
			foreach (NMMapBranch br in SelectedBranches)
			{
				if (br.EnclosedImage != null)
					br.EnclosedImageLayoutMode = mode;
			}
		}

		private void command_SetEnclosedImageLayoutMode_can(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasBranchSelection)
			{
				CommandTool.SetUndoSource(e, this);

				var b = Array.Find(SelectedBranches, br => br.EnclosedImage != null);
				e.CanExecute = (b != null);
			}
		}
		#endregion

		#region command_SetOverlayType

		private void command_SetOverlayType_exec(object sender, ExecutedRoutedEventArgs e)
		{
			var b = CommandTool.GetParameter(e);
			if (!(b is GraphicOverlayType))
				return;

			var ovt = (GraphicOverlayType) b;
			using (UndoManager.BeginGroup(this))
			{
				foreach (NMGraphic gr in LogicalSelectedGraphics)
				{
					if (gr.CanHaveOverlay)
						gr.OverlayTpe = ovt;
				}
			}
		}

		private void command_SetOverlayType_can(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasGraphicSelection)
			{
				CommandTool.SetUndoSource(e, this);

				var gr = Array.Find(LogicalSelectedGraphics, g => g.CanHaveOverlay);
				e.CanExecute = (gr != null);
			}
		}
		#endregion

		#region command_SetConnectionStyle

		private void command_SetConnectionStyle_exec(object sender, ExecutedRoutedEventArgs e)
		{
			var b = CommandTool.GetParameter(e);
			if (!(b is ChildrenConnectionStyle))
				return;

			var style = (ChildrenConnectionStyle) b;
			using (UndoManager.BeginGroup(this))
			{
				foreach (NMMapBranch br in SelectedBranches)
					br.ConnectionStyleForChildren = style;
			}
		}

		private void command_SetConnectionStyle_can(object sender, CanExecuteRoutedEventArgs e)
		{
			if (HasBranchSelection)
			{
				CommandTool.SetUndoSource(e, this);
				CommandTool.SetValue(e, SelectedBranches[0].ConnectionStyleForChildren);

				e.CanExecute = true;
			}
		}
		#endregion

		#region command_AddPlainTextAsBranch

		private void command_AddPlainTextAsBranch_exec(object sender, ExecutedRoutedEventArgs e)
		{
			var input_obj = CommandTool.GetParameter(e);
			string name = null, note = null;

			if (input_obj is string)
				name = input_obj as string;
			else if (input_obj is KeyValuePair<string, WordDefinition[]>)
			{
				var p = (KeyValuePair<string, WordDefinition[]>) input_obj;
				name = p.Key;

				var sb = new StringBuilder();
				foreach (var wd in p.Value)
				{
					if (sb.Length > 0)
					{
						sb.AppendLine();
						sb.AppendLine();
					}
					sb.Append(wd.GetDescription());
				}

				note = sb.ToString();
			}

			using (UndoManager.BeginGroup())
			{
				if (HasBranchSelection)
				{
					foreach (NMMapBranch b in SelectedBranches)
					{
						var new_child = b.CreateChild(b.IsRoot ? Map.Document.GraphicClassIdentifier : b.BranchType, name, System.Drawing.PointF.Empty);

						if (!string.IsNullOrEmpty(note))
							CreateBranchNote(new_child, note);
					}
				}
				else
				{
					var new_child = Map.Root.CreateChild(Map.Document.GraphicClassIdentifier, name, System.Drawing.PointF.Empty);

					if (!string.IsNullOrEmpty(note))
						CreateBranchNote(new_child, note);
				}
			}
		}

		private void CreateBranchNote(NMMapBranch branch, string note)
		{
			var link_info = new NMAttachedText();
			link_info.Text = new NMRichText(branch, new PowerGui.Text.Document(note));

			branch.BranchNotes.Add(link_info);
		}
		#endregion

		#region command_EditShapeEffects
		private void command_EditShapeEffects_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = HasGraphicSelection;
		}

		private void command_EditShapeEffects_exec(object sender, ExecutedRoutedEventArgs e)
		{
		}
		#endregion

		#region command_TogglePagesViewMode
		private void command_TogglePagesViewMode_exec(object sender, ExecutedRoutedEventArgs e)
		{
			Map.PageViewMode = !Map.PageViewMode;
		}

		private void command_TogglePagesViewMode_can(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (Map != null);
			if (e.CanExecute)
				CommandTool.SetIsChecked(e, Map.PageViewMode);
		}
		#endregion

		#endregion
	}
}
