using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using PowerGui.Controls;
namespace MineTro.GUI {
    public partial class NovaView : ScrollView, IEditTarget {
        #region View Modes
        /// <summary>
        /// Enumeration representation of the different view modes
        /// for the <see cref="NovaView"/> UI control.
        /// </summary>
        public enum ViewMode {
            Default,
            Drag,
            AddBranchAtPoint,
            AddChild,
            AddSibling,
            Graft,
            LinkLine,
            Zoom
        }

        /// <summary>
        /// Enumeration that represents whether a particular <see cref="ViewMode"/>
        /// is active until the first operation (such as dragging or clicking) is finished,
        /// or if the <see cref="ViewMode"/> is to remain active indefinitely.
        /// </summary>
        public enum ViewModeLifetime {
            Infinite,
            Once
        }
        #endregion View Modes

        #region Mouse Down Action
        private enum MouseDownAction {
            /// <summary>
            /// The mouse hasn't gone down at all. Duh.
            /// </summary>
            Nothing,

            /// <summary>
            /// The mouse went down on nothing, or with the Shift key pressed,
            /// so the user is selecting a rectangular region.
            /// </summary>
            SelectRect,

            /// <summary>
            /// The mouse went down on graphics with the right mouse button.
            /// </summary>
            RightEndGraphics,

            /// <summary>
            /// The mouse went down on the "collapse node" glyph for a branch,
            /// so they're probably going to do some collapsing or expanding of
            /// nodes.
            /// </summary>
            CollapseGlyph,

            /// <summary>
            /// The mouse went down on some text, in which case it may mean
            /// different things in different text view modes.
            /// </summary>
            InsertGraphics,

            /// <summary>
            /// The mouse went down on text, with the Control key pressed,
            /// which means that the user is grabbing the graphics to graft
            /// them, regardless of edit mode.
            /// </summary>
            Reparenting,

            ReparentingOnly,

            /// <summary>
            /// The user is performing a near-normal text selection action.
            /// </summary>
            ModifySelection,

            DragEnclosedGraphics,

            DragLinkLine,

            /// <summary>
            /// Create a new branch at the position clicked.
            /// </summary>
            AddBranchAtPoint,

            AddChild,

            AddSibling,

            ZoomArea
        }
        #endregion Mouse Down Action

        private static RectangleF GetBranchPresentationBounds(NMMapBranch branch) {
            RectangleF bounds = branch.GetAllBranchOutlinePoints(true, true, true).GetBounds();
            float offset = (branch.IsRoot ? 10 : 30);
            bounds.Offset(-offset / 2, -offset / 2);
            bounds.Inflate(offset, offset);
            // fix negative left
            bounds = new RectangleF(Math.Max(0, bounds.X), Math.Max(0, bounds.Y),
                bounds.Width, bounds.Height);
            return bounds;
        }

        #region Presentation
        private PresentationCurrentNodeAnimation GetPresentationCurrentNodeAnimation() {
            PresentationCurrentNodeAnimation animation = null;
            foreach (Animation anim in Animations) {
                if (anim is PresentationCurrentNodeAnimation) {
                    animation = anim as PresentationCurrentNodeAnimation;
                    break;
                }
            }
            if (animation == null) {
                animation = new PresentationCurrentNodeAnimation();
                Animations.Add(animation);
            }
            return animation;
        }

        public void PresentBranch(NMMapBranch branch) {
            PresentBranch(branch, false);
        }

        public void PresentBranch(NMMapBranch branch, bool center) {
            if (branch == null) {
                return;
            }
            NMMapBranch temporary = branch;
            while (temporary != null) {
                temporary.ChildrenHidden = false;
                temporary = temporary.Parent;
            }
            foreach (NMMapBranch aChild in branch.Children) {
                aChild.ChildrenHidden = true;
            }
            UpdateMapCanvas();

            NMMapBranch oldPresentationNode = CurrentPresentationNode;
            if (oldPresentationNode != null) {
                _presentationUndoManager.Add(() => {
                    CurrentPresentationNode = oldPresentationNode;
                    FocusPresentationBranch(CurrentPresentationNode, false);
                });
            }

            CurrentPresentationNode = branch;
            FocusPresentationBranch(CurrentPresentationNode, center);
        }

        #endregion
        private delegate void NoParameterDelegate();

        private class MouseDownInfo : IDisposable {
            public const float GraftAnimSize = 12.0f;

            public readonly NovaView View;

            public readonly SelectionMode MouseDownSelectionMode;

            private NMGraphic[] movingGraphics;
            public PointF mouseOffsetInGraphic, mouseOffsetInBranch;
            public bool CanGraft;
            public PointF Graphics0Pos0;
            private bool graftCopy;
            private NMMapBranch graftTarget;
            private ReparentOperation reparentOperation;

            public MouseDownInfo(NovaView view, PointF clientMouseDown) {
                View = view;
                MouseDownSelectionMode = View.CurrentSelectionMode;
                GraftCopy = (Control.ModifierKeys & Keys.Control) != 0;
                MovingGraphics = NMLayoutEngine.MinimumGraphicCoverForGraphics(view.MapUI.SelectedGraphics, false).ToArray();
                if (MovingGraphics.Length > 0) {
                    NMGraphic firstGraphic = MovingGraphics[0];
                    RectangleF graphicBounds = firstGraphic.Bounds;
                    RectangleF branchBounds = firstGraphic.Branch.BranchBounds;
                    mouseOffsetInGraphic.X = graphicBounds.X - clientMouseDown.X;
                    mouseOffsetInGraphic.Y = graphicBounds.Y - clientMouseDown.Y;
                    mouseOffsetInBranch.X = branchBounds.X - clientMouseDown.X;
                    mouseOffsetInBranch.Y = branchBounds.Y - clientMouseDown.Y;
                    Graphics0Pos0 = movingGraphics[0].Bounds.Location;
                }
            }

            public NMGraphic[] MovingGraphics {
                get {
                    return movingGraphics;
                }
                private set {
                    movingGraphics = value;
                    CanGraft = false;
                    if (movingGraphics != null) {
                        foreach (NMGraphic graphic in movingGraphics) {
                            if (!graphic.IsLinkedGraphics && !graphic.IsEnclosedGraphics) {
                                CanGraft = true;
                                return;
                            }
                        }
                    }
                }
            }

            public NMMapBranch GraftTarget {
                get {
                    return graftTarget;
                }
                set {
                    if (GraftTarget == value) {
                        return;
                    }
                    graftTarget = value;
                    UpdateGraftAnimation();
                }
            }

            public ReparentOperation GraftOperation {
                get {
                    return reparentOperation;
                }
                set {
                    if (GraftOperation == value) {
                        return;
                    }
                    reparentOperation = value;
                    UpdateGraftAnimation();
                }
            }

            public bool GraftCopy {
                get {
                    return CanGraft && graftCopy;
                }
                set {
                    if (graftCopy == value) {
                        return;
                    }
                    graftCopy = value;
                    if (IsGrafting) {
                        UpdateGraftAnimation();
                        View.MouseMoveSelection(View.ToClient(View.PointToClient(Cursor.Position)), false);
                    }
                }
            }

            private bool IsGrafting {
                get {
                    switch (View.mouseDownAction) {
                        case MouseDownAction.Reparenting:
                        case MouseDownAction.ReparentingOnly:
                            return true;
                        case MouseDownAction.ModifySelection:
                            return View.mouseDownKnob == NMKnob.None;
                        default:
                            return false;
                    }
                }
            }

            public void UpdateGraftAnimation() {
                if (GraftTarget == null) {
                    View.GraftAnimation = null;
                    return;
                }
                View.GraftAnimation = new GraftingAnimation(GraftCopy, GraftTarget, GraftAnimSize, GraftOperation);
            }

            public void UpdateGraftOperationWithGraphicsAndMouseLocation(PointF p) {
                if (!CanGraft) {
                    return;
                }
                Set<NMMapBranch> ignoredBranches = new Set<NMMapBranch>();
                if (!GraftCopy) {
                    foreach (NMGraphic graphic in MovingGraphics) {
                        ignoredBranches.Add(graphic.Branch);
                    }
                }
                if (IsGrafting) {
                    GraftTarget = BranchAtPointIgnoringBranches(p, ignoredBranches, View.Map.Root);
                } else {
                    GraftTarget = null;
                }
                if (GraftTarget == null) {
                    GraftOperation = ReparentOperation.Moving;
                    return;
                }
                ReparentOperation operation = GraftingAnimation.HitTest(GraftTarget, p, GraftAnimSize);
                if (MovingGraphics.Length == 1 && !GraftCopy) {
                    NMMapBranch movingBranch = MovingGraphics[0].Branch;
                    if (movingBranch.Parent == GraftTarget.Parent) {
                        int movingIndex = movingBranch.Parent.Children.IndexOf(movingBranch);
                        int targetIndex = GraftTarget.Parent.Children.IndexOf(GraftTarget);
                        if ((operation == ReparentOperation.GraftAsAboveSibling && movingIndex == targetIndex - 1)
                            || (operation == ReparentOperation.GraftAsBelowSibling && movingIndex == targetIndex + 1)) {
                            operation = ReparentOperation.Moving;
                        }
                    } else if (movingBranch.Parent == GraftTarget) {
                        if (operation == ReparentOperation.GraftAsChild || operation == ReparentOperation.GraftRoot) {
                            operation = ReparentOperation.Moving;
                        }
                    }
                }
                GraftOperation = operation;
            }

            private NMMapBranch BranchAtPointIgnoringBranches(PointF p, Set<NMMapBranch> ignore, NMMapBranch start) {
                if (ignore.Contains(start) || start.IsHidden) {
                    return null;
                }
                if (start.BranchBounds.Contains(p)) {
                    return start;
                }
                foreach (NMMapBranch child in start.Children) {
                    NMMapBranch found = BranchAtPointIgnoringBranches(p, ignore, child);
                    if (found != null) {
                        return found;
                    }
                }
                return null;
            }

            public void Dispose() {
                GraftTarget = null;
                GraftOperation = ReparentOperation.Moving;
            }
        }

        #region Context Menu
        public class NovaViewContextMenuEventArgs : ContextMenuEventArgs {
            public NovaViewContextMenuEventArgs(ContextMenuType type, PowerGui.Controls.ContextMenuReason reason, Control control,
                Point location) : base(reason, control, location) {
                MenuType = type;
            }
            public ContextMenuType MenuType { get; private set; }
            public enum ContextMenuType {
                Background, Graphic
            }
        }
        #endregion
        #region Graft
        public bool PageView
        {
            get
            {
                if (Map == null)
                {
                    return false;
                }
                else return Map.PageViewMode;
            }
            set
            {
                if (Map == null)
                {
                    return;
                }
                Map.PageViewMode = value;
            }
        }
        public enum ReparentOperation {
            Moving, GraftAsChild, GraftAsAboveSibling, GraftAsBelowSibling, GraftRoot
        }

        #endregion

        private enum SelectionMode {
            Add,
            Xor,
            Single
        }
    }
}
