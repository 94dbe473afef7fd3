/*
 * Base for elements of a data tree that hand document-wide concerns to their parent. Invalidation,
 * outline-reload and hidden-children events are raised on the element and then on each NMBase
 * ancestor. IsDirty, UndoManager and ResourceProvider are answered by asking the parent, so a
 * detached element reports not dirty and no undo manager. When an element loses or changes its
 * resource provider, ResourceProvider copies the resources it uses into a temporary in-memory
 * store or into the new provider. It renames them when the store picks a different key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using MineTro.Utils;
using System.Collections;
using System.Drawing;
using MineTro.Search;
using System.Windows.Forms;

namespace MineTro.Data
{
	[Serializable]
	public abstract class NMBase : ElementBase, IDisposable, IUndoSource, INotifyPropertyChanged
	{
		#region Static Members

		internal const float FLOATING_ERROR_MARGIN = 0.001f;
		#endregion

		#region Events
		[NonCloned]
		public event EventHandler<GenericRoutedEventArgs<RectangleF>> InvalidateArea;
		/// <summary>
		/// Empty rectangles are dropped before any handler runs. Otherwise a listener on an
		/// ancestor sees the invalidations of every descendant.
		/// </summary>
		protected internal void OnInvalidateArea(RectangleF area)
		{
			if (area.IsEmpty)
				return;
			if (InvalidateArea != null)
				InvalidateArea(this, new GenericRoutedEventArgs<RectangleF>(area));
			if (ParentElement != null)
				((NMBase)ParentElement).OnInvalidateArea(area);
		}


		public event EventHandler OutlineNeedsReload;
		protected void OnOutlineNeedsReload()
		{
			if (OutlineNeedsReload != null)
				OutlineNeedsReload(this, EventArgs.Empty);
			if (ParentElement != null)
				((NMBase) ParentElement).OnOutlineNeedsReload();
		}

		public bool IsUndoingOrRedoing
		{
			get
			{
				return UndoManager != null && UndoManager.IsUndoingOrRedoing;
			}
		}

		public event EventHandler<GenericEventArgs<NMMapBranch>> ChildrenHiddenChanged;
		protected void OnChildrenHiddenChanged(NMMapBranch source)
		{
			if (ChildrenHiddenChanged != null)
				ChildrenHiddenChanged(this, new GenericEventArgs<NMMapBranch>(source));
			if (ParentElement is NMBase)
				(ParentElement as NMBase).OnChildrenHiddenChanged(source);
		}
		#endregion

		public abstract IEnumerable<string> ResourcesInUse
		{
			get;
		}

		public NMBase()
		{
			// Each instance gets its own AdditionalData with this element passed as the owner.
			AdditionalData = new NestedDictionary(this);
		}

		public virtual void Dispose()
		{
		}

		public NestedDictionary AdditionalData
		{
			get;
            protected set;
		}

		#region updating
		private int _updatingCount;
		public bool IsUpdating
		{
			get
			{
				return _updatingCount > 0;
			}
		}

		/// <summary>
		/// Calls nest, so IsUpdating stays true until every BeginUpdate has a matching EndUpdate.
		/// Each call registers its inverse with the undo manager so that undo restores the count.
		/// This method uses UndoManager without the null check that BeginDisableUndo has.
		/// </summary>
		public virtual void BeginUpdate()
		{
			_updatingCount++;
			UndoManager.Add(this, new SimpleAction(() => EndUpdate()));
		}

		public virtual void EndUpdate()
		{
			// An unbalanced EndUpdate throws rather than letting the counter go negative.
			if (_updatingCount == 0)
				throw new InvalidOperationException("this is not IsUpdating");
			_updatingCount--;
			UndoManager.Add(this, new SimpleAction(() => BeginUpdate()));
		}
		#endregion


		/// <summary>
		/// Brackets changes that must not be recorded as undo steps. Both halves do nothing when
		/// the element has no undo manager.
		/// </summary>
		protected void BeginDisableUndo()
		{
			if (UndoManager != null)
				UndoManager.BeginDisableRegistration();
		}

		
		protected void EndDisableUndo()
		{
			if (UndoManager != null)
				UndoManager.EndDisableRegistration();
		}


		public virtual bool IsDirty
		{
			get
			{
				if (ParentElement == null || !(ParentElement is NMBase))
					return false;
				return ((NMBase)ParentElement).IsDirty;
			}
			set
			{
				// Only true travels upward, so setting false on a child never clears the flag
				// higher in the tree.
				if (value && ParentElement != null && ParentElement is NMBase)
				{
					((NMBase)ParentElement).IsDirty = value;
				}
			}
		}


		public virtual UndoManager UndoManager
		{
			get
			{
				if (ParentElement != null && ParentElement is NMBase)
				{
					return ((NMBase)ParentElement).UndoManager;
				}
				return null;
			}
			// The base setter discards the value, so only overrides can hold a manager.
			set
			{
				
			}
		}


		[NonCloned]
		internal InMemoryResourceProvider _temporaryResourceProvider;
		[NonCloned]
		internal IResourceProvider _lastValidProvider;
		internal virtual IResourceProvider ResourceProvider
		{
			get
			{
				IResourceProvider provider = null;

				// A parent's provider always takes priority over anything stored on this element.
				if(ParentElement != null && ParentElement is NMBase)
				{
					provider = (ParentElement as NMBase).ResourceProvider;
				}

				
				// With no provider from above, an in-memory store is built once and seeded from
				// the last provider seen. Resources therefore stay available while the element is
				// detached.
				if (provider == null)
				{
					if(_temporaryResourceProvider == null)
					{
						_temporaryResourceProvider = new InMemoryResourceProvider();
						if (_lastValidProvider != null)
						{	
							foreach (string s in ResourcesInUse)
							{
								// AddData can return a key other than the one requested. The
								// element is then told to use the returned key through
								// RenameResource, so its references still resolve.
								string result = _temporaryResourceProvider.AddData(s, _lastValidProvider.LoadData(s));
								if (s != result)
								{
									RenameResource(s, result);
								}
							}
						}
					}
					return _temporaryResourceProvider;
				}
				else 
				{
					// Migration runs when a temporary store exists or the provider has changed
					// since the last read. The temporary store is preferred as the source, only
					// resources it actually holds are copied, and the store is dropped afterwards.
					if (_temporaryResourceProvider != null || (_lastValidProvider != null && _lastValidProvider != provider))
					{
						IResourceProvider source = _temporaryResourceProvider;
						if (source == null)
							source = _lastValidProvider;
						foreach (string s in ResourcesInUse)
						{
							if (source.HasData(s))
							{
								string result = provider.AddData(s, source.LoadData(s));
								if (s != result)
								{
									RenameResource(s, result);
								}
							}
						}
						_temporaryResourceProvider = null;
					}
					// Remembered so the next read can tell that the provider has changed.
					if(_lastValidProvider != provider)
					{
						_lastValidProvider = provider;
					}
					return provider;
				}
			}
		}

		public abstract void RenameResource(string oldName, string newName);

		#region INotifyPropertyChanged implementation
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		#endregion
	}
}
