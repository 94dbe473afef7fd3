/*
 * Holds the line, fill, corner and spacing settings for a boundary, and ties each edit to the
 * owning NMBase through BaseObject. Every property setter follows the same steps: it returns early
 * when the value is equal, opens an undo group on the owner's UndoManager, marks the owner dirty,
 * records a delegate that puts the old value back, stores the new value, and then raises the
 * property's own event followed by BoundarySettingsChanged. Undo and dirty tracking reach the
 * owner only through BaseObject, so that link has to be set before the setters are used for
 * undoable edits. Listeners can subscribe to one property or to the single catch-all event.
 */
using System;
using System.Drawing;
using MineTro.Utils;

namespace MineTro.Data
{
	/// <summary>
	/// Settings object for customising the visual presentation of an NMBoundary.
	/// </summary>
	[Serializable()]
	public class BoundarySettings : IUndoSource
	{
		private Color _lineColor;
		/// <summary>The colour that the boundary's line is drawn using.</summary>
		public virtual Color LineColor 
		{
			get { return _lineColor; }
			set
			{
				// object.Equals compares the boxed Colors with Color.Equals, which also compares
				// name and known-colour state. So Color.Red and Color.FromArgb(255, 255, 0, 0)
				// count as different, and switching between them is still recorded and raised.
				if(object.Equals(_lineColor, value)) return;
				// The group is opened here and closed when the using block ends, after both events
				// have been raised, so every handler runs while the group is still open.
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "LineColor")))
				{
					IsDirty = true;
					// The old value is copied into a local before the field is overwritten. The
					// undo delegate closes over this local; if it read _lineColor instead, it
					// would restore the new value.
					Color oldValue = _lineColor;
					// Undo goes back through the public setter, not the field. Restoring therefore
					// also marks the owner dirty, calls UndoManager.Add again and raises both
					// change events.
					UndoManager.Add(this, delegate { LineColor = oldValue; });
					_lineColor = value;
					// Both events fire after the field is written, the specific one first, so
					// handlers read the new value from the property.
					OnLineColorChanged(new GenericEventArgs<Color>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="LineColor"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<Color>> LineColorChanged;

		/// <summary>
		/// Raises the <see cref="LineColorChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;Color&gt;"/> that contains the event data.</param>
		protected virtual void OnLineColorChanged(GenericEventArgs<Color> e) 
		{
			// Handlers run synchronously inside the setter. If one throws, the remaining handlers
			// and BoundarySettingsChanged are skipped, but the new value and its undo entry are
			// already in place.
			if(LineColorChanged != null) LineColorChanged(this, e); 
		}

		private Color _fillColor;
		/// <summary>The colour that the boundary's fill is painted using.</summary>
		public virtual Color FillColor 
		{
			get { return _fillColor; }
			set 
			{
				// Uses the same Color equality as LineColor, so a named colour and an equal ARGB
				// value count as a change.
				if(object.Equals(_fillColor, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "FillColor")))
				{
					IsDirty = true;
					Color oldValue = _fillColor;
					UndoManager.Add(this, delegate { FillColor = oldValue; });
					_fillColor = value;
					OnFillColorChanged(new GenericEventArgs<Color>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="FillColor"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<Color>> FillColorChanged;

		/// <summary>
		/// Raises the <see cref="FillColorChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;Color&gt;"/> that contains the event data.</param>
		protected virtual void OnFillColorChanged(GenericEventArgs<Color> e) 
		{
			if(FillColorChanged != null) FillColorChanged(this, e); 
		}

		private Graphics.LineStyle _lineStyle;
		/// <summary>The style that the boundary's line is drawn using.</summary>
		public virtual Graphics.LineStyle LineStyle 
		{
			get { return _lineStyle; }
			set
			{
				// object.Equals boxes both values and compares them with the type's own Equals,
				// which is a value comparison for a value type.
				if(object.Equals(_lineStyle, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "LineStyle")))
				{
					IsDirty = true;
					Graphics.LineStyle oldValue = _lineStyle;
					UndoManager.Add(this, delegate { LineStyle = oldValue; });
					_lineStyle = value;
					OnLineStyleChanged(new GenericEventArgs<Graphics.LineStyle>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="LineStyle"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<Graphics.LineStyle>> LineStyleChanged;

		/// <summary>
		/// Raises the <see cref="LineStyleChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;LineStyle&gt;"/> that contains the event data.</param>
		protected virtual void OnLineStyleChanged(GenericEventArgs<Graphics.LineStyle> e) 
		{
			if(LineStyleChanged != null) LineStyleChanged(this, e); 
		}

		private float _lineWidth;
		/// <summary>The width of the boundary's line.</summary>
		/// <remarks>This value is measure in Points.</remarks>
		public virtual float LineWidth 
		{
			get { return _lineWidth; }
			set
			{
				// For floats, object.Equals uses float.Equals, which compares exactly and treats
				// NaN as equal to NaN. So 1.0f and 1.0000001f count as different and each records
				// an undo entry, while setting NaN twice does nothing the second time.
				if(object.Equals(_lineWidth, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "LineWidth")))
				{
					IsDirty = true;
					float oldValue = _lineWidth;
					UndoManager.Add(this, delegate { LineWidth = oldValue; });
					_lineWidth = value;
					OnLineWidthChanged(new GenericEventArgs<float>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="LineWidth"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<float>> LineWidthChanged;

		/// <summary>
		/// Raises the <see cref="LineWidthChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;float&gt;"/> that contains the event data.</param>
		protected virtual void OnLineWidthChanged(GenericEventArgs<float> e) 
		{
			if(LineWidthChanged != null) LineWidthChanged(this, e); 
		}

		private float _curveRadius;
		/// <summary>The radius used when CornerStyle == Curved.</summary>
		public virtual float CurveRadius 
		{
			get { return _curveRadius; }
			set 
			{
				// The setter does not look at CornerStyle, so the radius is stored and announced
				// whatever corner style is set.
				if(object.Equals(_curveRadius, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CurveRadius")))
				{
					IsDirty = true;
					float oldValue = _curveRadius;
					UndoManager.Add(this, delegate { CurveRadius = oldValue; });
					_curveRadius = value;
					OnCurveRadiusChanged(new GenericEventArgs<float>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="CurveRadius"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<float>> CurveRadiusChanged;

		/// <summary>
		/// Raises the <see cref="CurveRadiusChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;float&gt;"/> that contains the event data.</param>
		protected virtual void OnCurveRadiusChanged(GenericEventArgs<float> e) 
		{
			if(CurveRadiusChanged != null) CurveRadiusChanged(this, e); 
		}

		private CornerStyle _cornerStyle;
		/// <summary>The style of corners used to draw the boundary.</summary>
		public virtual CornerStyle CornerStyle 
		{
			get { return _cornerStyle; }
			set 
			{
				if(object.Equals(_cornerStyle, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "CornerStyle")))
				{
					IsDirty = true;
					CornerStyle oldValue = _cornerStyle;
					UndoManager.Add(this, delegate { CornerStyle = oldValue; });
					_cornerStyle = value;
					OnCornerStyleChanged(new GenericEventArgs<CornerStyle>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="CornerStyle"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<CornerStyle>> CornerStyleChanged;

		/// <summary>
		/// Raises the <see cref="CornerStyleChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;CornerStyle&gt;"/> that contains the event data.</param>
		protected virtual void OnCornerStyleChanged(GenericEventArgs<CornerStyle> e) 
		{
			if(CornerStyleChanged != null) CornerStyleChanged(this, e); 
		}

		private float _margin;
		/// <summary>The distance between the boundary and the bounds of the NMBase parent.</summary>
		public virtual float Margin 
		{
			get { return _margin; }
			set 
			{
				// No range check is made: zero and negative values are stored and raised like any
				// other.
				if(object.Equals(_margin, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Margin")))
				{
					IsDirty = true;
					float oldValue = _margin;
					UndoManager.Add(this, delegate { Margin = oldValue; });
					_margin = value;
					OnMarginChanged(new GenericEventArgs<float>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="Margin"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<float>> MarginChanged;

		/// <summary>
		/// Raises the <see cref="MarginChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;float&gt;"/> that contains the event data.</param>
		protected virtual void OnMarginChanged(GenericEventArgs<float> e) 
		{
			if(MarginChanged != null) MarginChanged(this, e); 
		}
		
		private bool _inheritsLineColor;
		/// <summary>Flag to indicate whether the LineColor is inherited from the NMBase.</summary>
		public virtual bool InheritsLineColor 
		{
			get { return _inheritsLineColor; }
			set 
			{
				// Changing this flag leaves the stored LineColor as it is; this class only records
				// and announces the flag.
				if(object.Equals(_inheritsLineColor, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "InheritsLineColor")))
				{
					IsDirty = true;
					bool oldValue = _inheritsLineColor;
					UndoManager.Add(this, delegate { InheritsLineColor = oldValue; });
					_inheritsLineColor = value;
					OnInheritsLineColorChanged(new GenericEventArgs<bool>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="InheritsLineColor"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<bool>> InheritsLineColorChanged;

		/// <summary>
		/// Raises the <see cref="InheritsLineColorChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;bool&gt;"/> that contains the event data.</param>
		protected virtual void OnInheritsLineColorChanged(GenericEventArgs<bool> e) 
		{
			if(InheritsLineColorChanged != null) InheritsLineColorChanged(this, e); 
		}
		private bool _drawsFill;
		/// <summary>Flag to indicate whether the boundary has a fill colour.</summary>
		public virtual bool DrawsFill 
		{
			get { return _drawsFill; }
			set 
			{
				// Clearing this flag leaves FillColor unchanged, so the earlier colour is still
				// there when the flag is set again.
				if(object.Equals(_drawsFill, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "DrawsFill")))
				{
					IsDirty = true;
					bool oldValue = _drawsFill;
					UndoManager.Add(this, delegate { DrawsFill = oldValue; });
					_drawsFill = value;
					OnDrawsFillChanged(new GenericEventArgs<bool>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="DrawsFill"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<bool>> DrawsFillChanged;

		/// <summary>
		/// Raises the <see cref="DrawsFillChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;bool&gt;"/> that contains the event data.</param>
		protected virtual void OnDrawsFillChanged(GenericEventArgs<bool> e) 
		{
			if(DrawsFillChanged != null) DrawsFillChanged(this, e); 
		}
		private bool _drawsLine;
		/// <summary>Flag to indicate whether the boundary has a line.</summary>
		public virtual bool DrawsLine 
		{
			get { return _drawsLine; }
			set 
			{
				// Clearing this flag leaves LineColor, LineStyle and LineWidth unchanged.
				if(object.Equals(_drawsLine, value)) return;
				using(UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "DrawsLine")))
				{
					IsDirty = true;
					bool oldValue = _drawsLine;
					UndoManager.Add(this, delegate { DrawsLine = oldValue; });
					_drawsLine = value;
					OnDrawsLineChanged(new GenericEventArgs<bool>(value));
					OnBoundarySettingsChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when the <see cref="DrawsLine"/> property is changed.
		/// </summary>
		public event EventHandler<GenericEventArgs<bool>> DrawsLineChanged;

		/// <summary>
		/// Raises the <see cref="DrawsLineChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="GenericEventArgs&lt;bool&gt;"/> that contains the event data.</param>
		protected virtual void OnDrawsLineChanged(GenericEventArgs<bool> e) 
		{
			if(DrawsLineChanged != null) DrawsLineChanged(this, e); 
		}

		/// <summary>
		/// Set-only, and the assigned value is ignored: any assignment, even false, marks the
		/// owning NMBase dirty. While BaseObject is null nothing is marked.
		/// </summary>
		internal bool IsDirty
		{
			set
			{
				if (BaseObject != null)
					BaseObject.IsDirty = true;
			}
		}

		/// <summary>
		/// Notify that some part of the BoundarySettings object has changed.
		/// </summary>
		public event EventHandler BoundarySettingsChanged;

		/// <summary>
		/// Raises the <see cref="BoundarySettingsChanged"/> event.
		/// </summary>
		protected virtual void OnBoundarySettingsChanged()
		{
			// Fires once for each change, after that property's own event, with EventArgs.Empty. A
			// handler that needs to know which setting changed must use the specific events.
			if (BoundarySettingsChanged != null) BoundarySettingsChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Gets the UndoManager the belongs to the object being edited.
		/// </summary>
		/// <value>The undo manager.</value>
		public UndoManager UndoManager
		{
			// Returns null while no BaseObject is set. The owner's manager is read on every call,
			// so reassigning BaseObject switches which history later edits go to.
			get
			{
				if (BaseObject != null)
					return BaseObject.UndoManager;
				else
					return null;
			}
		}

		private NMBase _baseObject;
		/// <summary>
		/// Setting this link raises no event, marks nothing dirty and records no undo. It decides
		/// where UndoManager and IsDirty point for every later edit.
		/// </summary>
		internal NMBase BaseObject
		{
			get { return _baseObject; }
			set { _baseObject = value; }
		}


	}
}
