using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Data.Graphics;
using PowerGui;
using PowerGui.Controls;
using MineTro.Utils;
using MineTro.GUI.Text;
using DragEventArgs=System.Windows.Forms.DragEventArgs;
using MineTro.Common;

using NMImage = MineTro.Data.Graphics.NMImage;

namespace MineTro.GUI {
  public partial class NovaView : ScrollView, IEditTarget {
    void SnapLinesFor(NMGraphic gr) {
      float minDistance = 100;
      int min = -1;
      PointF start = PointF.Empty;
      PointF end = PointF.Empty;
      float minDistanceRight = 100;
      RectangleF rMorph = Map.Root.MainGraphic.Bounds;
      PointF pt = Geometry.Middle(rMorph);
      RectangleF orig = gr.Branch.MainGraphic.Bounds;
      xSnapTo = orig.Location.X;
      ySnapTo = orig.Location.Y;
      PointF draggedMiddle = Geometry.Middle(orig);
      if (draggedMiddle.X >= pt.X) {
        pt.X = orig.Location.X;
        for (int i = 0, ii = snapLinesBranchBoundaries.Count; i < ii; i++) {
          RectangleF item = snapLinesBranchBoundaries[i];
          float d = pt.X - item.Left;
          if (Math.Abs(d) < minDistance) {
            minDistance = Math.Abs(d);
            min = i;
          }
        }
        if (minDistance <= 6) {
          RectangleF rect = snapLinesBranchBoundaries[min];
          if ((draggedMiddle.Y < Geometry.Middle(rect).Y)) {
            start.X = rect.Left;
            start.Y = orig.Location.Y - 10;
            end.X = rect.Left;
            end.Y = rect.Bottom + 10;
          } else {
            start.X = rect.Left;
            start.Y = rect.Top - 10;
            end.X = rect.Left;
            end.Y = orig.Location.Y + orig.Size.Height + 10;
          }
          xSnapTo = start.X;
        }
        pt.X = orig.Location.X + orig.Size.Width;
        for (int i = 0, ii = snapLinesBranchBoundaries.Count; i < ii; i++) {
          RectangleF item = snapLinesBranchBoundaries[i];
          float d = pt.X - item.Right;
          if (Math.Abs(d) < minDistanceRight) {
            minDistanceRight = Math.Abs(d);
            min = i;
          }
        }
        if (minDistanceRight <= 6 && minDistanceRight < minDistance) {
          RectangleF rect = snapLinesBranchBoundaries[min];
          if (draggedMiddle.Y < Geometry.Middle(rect).Y) {
            start.X = rect.Right;
            start.Y = orig.Location.Y - 10;
            end.X = rect.Right;
            end.Y = rect.Bottom + 10;
          } else {
            start.X = rect.Right;
            start.Y = rect.Top - 10;
            end.X = rect.Right;
            end.Y = orig.Location.Y + orig.Size.Height + 10;
          }
          xSnapTo = start.X - orig.Size.Width;
        }
      } else {
        pt.X = orig.Location.X + orig.Size.Width;
        for (int i = 0, ii = snapLinesBranchBoundaries.Count; i < ii; i++) {
          RectangleF item = snapLinesBranchBoundaries[i];
          float d = pt.X - item.Right;
          if (Math.Abs(d) < minDistance) {
            minDistance = Math.Abs(d);
            min = i;
          }
        }
        if (minDistance <= 6) {
          RectangleF rect = snapLinesBranchBoundaries[min];
          if ((draggedMiddle.Y < Geometry.Middle(rect).Y)) {
            start.X = rect.Right;
            start.Y = orig.Location.Y - 10;
            end.X = rect.Right;
            end.Y = rect.Bottom + 10;
          } else {
            start.X = rect.Right;
            start.Y = rect.Top - 10;
            end.X = rect.Right;
            end.Y = orig.Location.Y + orig.Size.Height + 10;
          }
          xSnapTo = start.X - orig.Size.Width;
        }
        pt.X = orig.Location.X;
        for (int i = 0, ii = snapLinesBranchBoundaries.Count; i < ii; i++) {
          RectangleF item = snapLinesBranchBoundaries[i];
          float d = pt.X - item.Left;
          if (Math.Abs(d) < minDistanceRight) {
            minDistanceRight = Math.Abs(d);
            min = i;
          }
        }
        if (minDistanceRight <= 6 && minDistanceRight < minDistance) {
          RectangleF rect = snapLinesBranchBoundaries[min];
          if ((draggedMiddle.Y < Geometry.Middle(rect).Y)) {
            start.X = rect.Left;
            start.Y = orig.Location.Y - 10;
            end.X = rect.Left;
            end.Y = rect.Bottom + 10;
          } else {
            start.X = rect.Left;
            start.Y = rect.Top - 10;
            end.X = rect.Left;
            end.Y = orig.Location.Y + orig.Size.Height + 10;
          }
          xSnapTo = start.X;
        }
      }
      if (minDistance <= 6 || minDistanceRight <= 6) {
        snapLines.Add(new NSnapLine(start, end, new float[] { 5, 3 }));
      }
      List<RectangleF> inPlumb = new List<RectangleF>();
      List<RectangleF> outPlumb = new List<RectangleF>();
      for (int i = 0, ii = snapLinesBranchBoundaries.Count; i < ii; i++) {
        RectangleF r = snapLinesBranchBoundaries[i];
        if(r.Left <= orig.Location.X + orig.Width) {
          if (r.Right >= orig.Location.X) {
            var mid = Geometry.Middle(r);
            if (mid.Y < draggedMiddle.Y) {
              outPlumb.Add(r);
            } else if (mid.Y > draggedMiddle.Y) {
              inPlumb.Add(r);
            }
          }
        }
      }
      if(inPlumb.Count + outPlumb.Count >= 2) {
        minDistance = 10000;
        float maxMinDistance = 10000;
        RectangleF minRect = RectangleF.Empty;
        RectangleF maxMinRect = RectangleF.Empty;

        RectangleF minRect2 = RectangleF.Empty;
        RectangleF maxMinRect2 = RectangleF.Empty;

        if(inPlumb.Count > 0) {
          for(int i = inPlumb.Count - 1; i>= 0; i--) {
            RectangleF item = inPlumb[i];
            float dy = item.Top - (orig.Bottom);
            if(item.Top < orig.Bottom) {
              inPlumb.Remove(item);
            } else if(dy < minDistance) {
              maxMinDistance = minDistance;
              minDistance = dy;
              maxMinRect = minRect;
              minRect = item;
            } else if(dy < maxMinDistance) {
              maxMinRect = item;
              maxMinDistance = dy;
            }
          }
        }
        
        minDistance = 10000;
        maxMinDistance = 10000;
        
        if(outPlumb.Count > 0) {
          for(int i = outPlumb.Count - 1; i >= 0; i--) {
            RectangleF item = outPlumb[i];
            float dy = orig.Location.Y - item.Bottom;
            if(item.Bottom > orig.Location.Y) {
              outPlumb.Remove(item);
            } else if(dy < minDistance) {
              maxMinDistance = minDistance;
              minDistance = dy;
              maxMinRect2 = minRect2;
              minRect2 = item;
            } else if(dy < maxMinDistance) {
              maxMinRect2 = item;
              maxMinDistance = dy;
            }
          }
        }

        float dy1 = 1000;
        float preY1 = 1000;
        float snapY = 1000;

        float endSnapY = 1000;
        float randomY1 = 1000;
        float preEndSnapY = 1000;
        if(!Geometry.IsEmpty(maxMinRect) && !Geometry.IsEmpty(minRect)) {
          float delta = maxMinRect.Top - minRect.Bottom;
          float rectMiddle = minRect.Top - delta;
          dy1 = orig.Location.Y + orig.Height - rectMiddle;
          preY1 = rectMiddle - orig.Height;
        }
        if(!Geometry.IsEmpty(maxMinRect2) && !Geometry.IsEmpty(minRect2)) {
          float delta = minRect2.Top - maxMinRect2.Bottom;
          float rectMiddle = minRect2.Bottom + delta;
          endSnapY = orig.Location.Y - rectMiddle;
          preEndSnapY = rectMiddle;
        }
        PointF origMiddle = new PointF(orig.Location.X + orig.Width, orig.Location.Y + orig.Height);
        if(!Geometry.IsEmpty(minRect2) && !Geometry.IsEmpty(minRect)) {
          float middle = (minRect.Top - origMiddle.Y + (orig.Location.Y - minRect2.Bottom)) / 2;
          randomY1 = minRect2.Bottom + middle;
          snapY = orig.Location.Y - randomY1;
        }
        if(Math.Abs(dy1) < 6 || Math.Abs(endSnapY) < 6 || Math.Abs(snapY) < 6) {
          if(Math.Abs(dy1) <= Math.Abs(endSnapY) && Math.Abs(dy1) <= Math.Abs(snapY)) {
            ySnapTo = preY1;
            NSnapLine path = new NSnapLine();
            float lineUpperX = origMiddle.X;
            if(maxMinRect.Right > lineUpperX) {
              lineUpperX = maxMinRect.Right;
            }
            if(minRect.Right > lineUpperX) {
              lineUpperX = minRect.Right;
            }
            path.Path.AddLine(new PointF(maxMinRect.Right + 5, maxMinRect.Top + 0.5f), new PointF(lineUpperX + 25, maxMinRect.Top + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(minRect.Right + 5, minRect.Bottom + 0.5f), new PointF(lineUpperX + 25, minRect.Bottom + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(lineUpperX + 15.5f, maxMinRect.Top + 0.5f), new PointF(lineUpperX + 15.5f, minRect.Bottom + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, maxMinRect.Top + 0.5f - 8), new PointF(lineUpperX + 15.5f, maxMinRect.Top + 0.5f), new PointF(lineUpperX + 17.5f, maxMinRect.Top + 0.5f - 8) });
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, minRect.Bottom + 0.5f + 8), new PointF(lineUpperX + 15.5f, minRect.Bottom + 0.5f), new PointF(lineUpperX + 17.5f, minRect.Bottom + 0.5f + 8) });
            path.Path.StartFigure();

            path.Path.AddLine(new PointF(minRect.Right + 5, minRect.Top + 0.5f), new PointF(lineUpperX + 25, minRect.Top + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(origMiddle.X + 5, preY1 + orig.Size.Height + 0.5f), new PointF(lineUpperX + 25, preY1 + orig.Size.Height + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(lineUpperX + 15.5f, minRect.Top + 0.5f), new PointF(lineUpperX + 15.5f, preY1 + orig.Size.Height + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, minRect.Top + 0.5f - 8), new PointF(lineUpperX + 15.5f, minRect.Top + 0.5f), new PointF(lineUpperX + 17.5f, minRect.Top + 0.5f - 8) });
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, preY1 + orig.Size.Height + 0.5f + 8), new PointF(lineUpperX + 15.5f, preY1 + orig.Size.Height + 0.5f), new PointF(lineUpperX + 17.5f, preY1 + orig.Size.Height + 0.5f + 8) });
            path.Path.StartFigure();

            
            snapLines.Add(path);
          } else if(Math.Abs(endSnapY) <= Math.Abs(dy1) && Math.Abs(endSnapY) <= Math.Abs(snapY)) {
            ySnapTo = preEndSnapY;
            NSnapLine path = new NSnapLine();
            float lineUpperX = origMiddle.X;
            if(maxMinRect2.Right > lineUpperX) {
              lineUpperX = maxMinRect2.Right;
            }
            if(minRect2.Right > lineUpperX) {
              lineUpperX = minRect2.Right;
            }
            path.Path.AddLine(new PointF(maxMinRect2.Right + 5, maxMinRect2.Bottom + 0.5f), new PointF(lineUpperX + 25, maxMinRect2.Bottom + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(minRect2.Right + 5, minRect2.Top + 0.5f), new PointF(lineUpperX + 25, minRect2.Top + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(lineUpperX + 15.5f, maxMinRect2.Bottom + 0.5f), new PointF(lineUpperX + 15.5f, minRect2.Top + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, maxMinRect2.Bottom + 0.5f + 8), new PointF(lineUpperX + 15.5f, maxMinRect2.Bottom + 0.5f), new PointF(lineUpperX + 17.5f, maxMinRect2.Bottom + 0.5f + 8) });
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, minRect2.Top + 0.5f - 8), new PointF(lineUpperX + 15.5f, minRect2.Top + 0.5f), new PointF(lineUpperX + 17.5f, minRect2.Top + 0.5f - 8) });
            path.Path.StartFigure();

            path.Path.AddLine(new PointF(minRect2.Right + 5, minRect2.Bottom + 0.5f), new PointF(lineUpperX + 25, minRect2.Bottom + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(origMiddle.X + 5, preEndSnapY + 0.5f), new PointF(lineUpperX + 25, preEndSnapY + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(lineUpperX + 15.5f, minRect2.Bottom + 0.5f), new PointF(lineUpperX + 15.5f, preEndSnapY + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, minRect2.Bottom + 0.5f + 8), new PointF(lineUpperX + 15.5f, minRect2.Bottom + 0.5f), new PointF(lineUpperX + 17.5f, minRect2.Bottom + 0.5f + 8) });
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, preEndSnapY + 0.5f - 8), new PointF(lineUpperX + 15.5f, preEndSnapY + 0.5f), new PointF(lineUpperX + 17.5f, preEndSnapY + 0.5f - 8) });
            snapLines.Add(path);
          } else if(Math.Abs(snapY) <= Math.Abs(endSnapY) && Math.Abs(snapY) <= Math.Abs(dy1)) {
            ySnapTo = randomY1;
            NSnapLine path = new NSnapLine();
            float lineUpperX = origMiddle.X;
            if(minRect2.Right > lineUpperX) {
              lineUpperX = minRect2.Right;
            }
            if(minRect.Right > lineUpperX) {
              lineUpperX = minRect.Right;
            }
            path.Path.AddLine(new PointF(minRect2.Right + 5, minRect2.Bottom + 0.5f), new PointF(lineUpperX + 25, minRect2.Bottom + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(origMiddle.X + 5, randomY1 + 0.5f), new PointF(lineUpperX + 25, randomY1 + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(lineUpperX + 15.5f, minRect2.Bottom + 0.5f), new PointF(lineUpperX + 15.5f, randomY1 + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, minRect2.Bottom + 0.5f + 8), new PointF(lineUpperX + 15.5f, minRect2.Bottom), new PointF(lineUpperX + 17.5f, minRect2.Bottom + 0.5f + 8) });
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, randomY1 + 0.5f - 8), new PointF(lineUpperX + 15.5f, randomY1 + 0.5f), new PointF(lineUpperX + 17.5f, randomY1 + 0.5f - 8) });
            path.Path.StartFigure();

            path.Path.AddLine(new PointF(origMiddle.X + 5, randomY1 + orig.Size.Height + 0.5f), new PointF(lineUpperX + 25, randomY1 + orig.Size.Height + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(minRect.Right + 5, minRect.Top + 0.5f), new PointF(lineUpperX + 25, minRect.Top + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLine(new PointF(lineUpperX + 15.5f, randomY1 + orig.Size.Height + 0.5f), new PointF(lineUpperX + 15.5f, minRect.Top + 0.5f));
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, randomY1 + orig.Size.Height + 0.5f + 8), new PointF(lineUpperX + 15.5f, randomY1 + orig.Size.Height + 0.5f), new PointF(lineUpperX + 17.5f, randomY1 + orig.Size.Height + 0.5f + 8) });
            path.Path.StartFigure();
            path.Path.AddLines(new[] { new PointF(lineUpperX + 13.5f, minRect.Top + 0.5f - 8), new PointF(lineUpperX + 15.5f, minRect.Top + 0.5f), new PointF(lineUpperX + 17.5f, minRect.Top + 0.5f - 8) });
            
            snapLines.Add(path);
          }
        }
      }
    }
    
    void MouseMoveKnob(PointF p, bool commit) {
      if(mouseDownGraphic == null) {
        return;
      }
      bool equal = false;
      switch (mouseDownKnob) {
        case NMKnob.UpperLeft:
        case NMKnob.UpperRight:
        case NMKnob.LowerLeft:
        case NMKnob.LowerRight:
          if((mouseDownGraphic is NMImage && (ModifierKeys & Keys.Shift) == 0) || (!(mouseDownGraphic is NMImage) && (ModifierKeys & Keys.Shift) != 0)) {
            equal = true;
          }
          break;
        case NMKnob.UpperMiddle:
          break;
        case NMKnob.MiddleLeft:
          break;
      }
      mouseDownGraphic.MoveWithKnob(ref mouseDownKnob, p, equal);
    }

    public void FocusView() {
      if(IsEditing) {
        EditingTextView.Focus();
      } else {
        Focus();
      }
    }

    protected override void OnGotFocus(EventArgs e) {
      base.OnGotFocus(e);
      if(IsEditing) {
        EditingTextView.Focus();
      }
    }

    protected override void OnLostFocus(EventArgs e) {
      base.OnLostFocus(e);
      if(!DragingForm.Focused && InverseMode) {
        InverseMode = false;
      }
    }

    public virtual Point ContextMenuDefaultLocation {
      get {
        RectangleF r = GetSelectionRectangle();
        Rectangle rr = ToControl(Rectangle.Round(r));
        Rectangle cr = DisplayRectangle;
        if ((r.Width == 0 || r.Height == 0) || (!rr.IntersectsWith(cr))) {
          return new Point(cr.X + cr.Width / 2, cr.Y + cr.Height / 2);
        }
        rr.Intersect(cr);
        return new Point(rr.X, rr.Bottom);
      }
    }

    public event EventHandler<NovaViewContextMenuEventArgs> ContexMenuEvent {
      [MethodImpl(MethodImplOptions.Synchronized)] add {
        contextMenuEvent += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)] remove {
        contextMenuEvent -= value;
      }
    }

    protected virtual void OnContextMenuEvent(NovaViewContextMenuEventArgs cmea) {
      if (contextMenuEvent != null) {
        contextMenuEvent(this, cmea);
      }
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      if(!e.Handled) {
        if (e.KeyCode == KeyController.Shared.InverseModeKey && e.Modifiers == Keys.None) {
          InverseMode = true; e.Handled = true;
        } else if(e.KeyCode == Keys.ControlKey && mouseDownInfo != null) {
          mouseDownInfo.GraftCopy = true; e.Handled = true;
        } else {
          switch (e.KeyData) {
            case Keys.Left:
            case Keys.Up:
            case Keys.Right:
            case Keys.Down:
              if(!IsEditing) {
                SelectNextBranch(e.KeyData);
              }
              e.Handled = true;
              break;
            case Keys.Control | Keys.Up:
              if (!IsEditing) {
                Nudge(0, -1);
              }
              e.Handled = true;
              break;
            case Keys.Control | Keys.Down:
              if (!IsEditing) {
                Nudge(0, 1);
              }
              e.Handled = true;
              break;
            case Keys.Control | Keys.Left:
              if (!IsEditing) {
                Nudge(-1, 0);
              }
              e.Handled = true;
              break;
            case Keys.Control | Keys.Right:
              if (!IsEditing) {
                Nudge(1, 0);
              }
              e.Handled = true;
              break;
            case Keys.Delete:
              if (!IsEditing) {
                DeleteSelection();
              }
              e.Handled = true;
              break;
            case Keys.Home:
              if (!IsEditing) {
                SelectRoot();
              }
              e.Handled = true;
              break;
            case Keys.Control | Keys.Add:
              MapZoom *= 1.1f; e.Handled = true;
              break;
            case Keys.Control | Keys.Subtract:
              MapZoom *= 0.9f; e.Handled = true;
              break;
            case Keys.Control | Keys.Multiply:
              MapZoom = 1; e.Handled = true;
              break;
          }
        }
      }
      base.OnKeyDown(e);
    }

    protected override void OnKeyUp(KeyEventArgs e) {
      if(!e.Handled) {
        if(e.KeyCode == KeyController.Shared.InverseModeKey && e.Modifiers == Keys.None) {
          InverseMode = false; e.Handled = true;
        } else if(e.KeyCode == Keys.ControlKey && mouseDownInfo != null) {
          mouseDownInfo.GraftCopy = false; e.Handled = true;
        }
      }
      base.OnKeyUp(e);
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
      if(keyData == Keys.Apps) {
        OnContextMenuEvent(new NovaViewContextMenuEventArgs(MapUI.HasGraphicSelection ? NovaViewContextMenuEventArgs.ContextMenuType.Graphic : NovaViewContextMenuEventArgs.ContextMenuType.Background,
            ContextMenuReason.Keyboard,
            this,
            ContextMenuDefaultLocation
            ));
        return true;
      } else if(KeyController.HandleKey(this, keyData)) {
        return true;
      } else {
        return base.ProcessCmdKey(ref msg, keyData);
      }
    }

    protected override bool IsInputKey(Keys k) {
      switch (k) {
        case Keys.Left:
        case Keys.Right:
        case Keys.Up:
        case Keys.Down:
        case Keys.Delete:
        case Keys.Tab:
        case Keys.Home:
        case Keys.Return:
        case Keys.Control | Keys.Left:
        case Keys.Control | Keys.Right:
        case Keys.Control | Keys.Up:
        case Keys.Control | Keys.Down:
        case Keys.Control | Keys.Multiply:
        case Keys.Control | Keys.Add:
        case Keys.Control | Keys.Subtract:
          return true;
        default:
          return base.IsInputKey(k);
      }
    }

    protected override bool IsInputChar(char charCode) {
      return true;
    }

    public void Cut() {
      if(Map == null) return;
      if(MapUI.SelectedGraphics.Length != 1) return;
      using(Map.UndoManager.BeginGroup(MsgStr.Cut)) {
        Copy();
        DeleteSelection();
      }
    }
  }
}
