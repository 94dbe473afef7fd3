using System;
using MineTro.Utils;
namespace MineTro.Data
{
	/// <summary>
	/// This helper class provides general proxy 
	/// mechanisms for own inheritance patterns.
	/// </summary>
	public class InheritedObject<T>
	{
		/// <summary>
		/// Callback to access the inherited value.
		/// </summary>
		public delegate T GetInheritedValueCallback();

		/// <summary>
		/// Callback to validate a new value.
		/// </summary>
		public delegate void ValidateValueCallback(T oldValue, T newValue);

		// the undo provider
		private IUndoSource _undoManagerProvider = null;
		// for undo messages
		private string _friendlyObjectName = "";
		// the value
		private T _value = default(T);

		// if true, we inherit from our owner
		private bool _inherits = true;

		// the callback to the inherited value
		private GetInheritedValueCallback _getInheritedValue = null;

		private ValidateValueCallback _validateValue = null;

		/// <summary>
		/// Constructor for inherited value objects.
		/// </summary>
		/// <param name="internalStartingValue">
		/// The internal starting value that is used for this object, till the
		/// first time the "Inherits"-flag is changed. After this, the internal
		/// starting will not be used anymore. It should be set, to be able to return 
		/// something, till the "Inherits"-flag is set.
		/// </param>
		/// <param name="target">
		/// The undo object,
		/// modifications are recorded to.
		/// </param>
		/// <param name="getValueCallback">
		/// Your callback method to access the inherited value.
		/// (Bubbling up)
		/// </param>
		/// <param name="friendlyObjectName">
		/// For undo messages, we need some name.
		/// Please specify it, to guarantee nice undo messages.
		/// </param>
		public InheritedObject(T internalStartingValue,
				IUndoSource target,
				GetInheritedValueCallback getValueCallback,
			string friendlyObjectName)
			: this(internalStartingValue,
				target,
				getValueCallback,
				null,
				friendlyObjectName)
		{
		}


		/// <summary>
		/// Constructor for inherited value objects.
		/// </summary>
		/// <param name="internalStartingValue">
		/// The internal starting value that is used for this object, till the
		/// first time the "Inherits"-flag is changed. After this, the internal
		/// starting will not be used anymore. It should be set, to be able to return 
		/// something, till the "Inherits"-flag is set.
		/// </param>
		/// <param name="target">
		/// The undo object,
		/// modifications are recorded to.
		/// </param>
		/// <param name="getValueCallback">
		/// Your callback method to access the inherited value.
		/// (Bubbling up)
		/// </param>
		/// <param name="validateValueCallback">
		/// Your callback method to validate the new value.
		/// </param>
		/// <param name="friendlyObjectName">
		/// For undo messages, we need some name.
		/// Please specify it, to guarantee nice undo messages.
		/// </param>
		public InheritedObject(T internalStartingValue,
				IUndoSource target,
				GetInheritedValueCallback getValueCallback,
				ValidateValueCallback validateValueCallback,
				string friendlyObjectName)
		{
			_value = internalStartingValue;

			if (getValueCallback == null)
				throw new ArgumentNullException("getValueCallback");
			
			_getInheritedValue = getValueCallback;
			_validateValue = validateValueCallback;
			_undoManagerProvider = target;
			_friendlyObjectName = friendlyObjectName;
		}

		/// <summary>
		/// The the local, internal value.
		/// </summary>
		public T InternalValue
		{
			get { return _value; }
		}

		/// <summary>
		/// This property  provides the read and write
		/// the effective, maybe inherited, value.
		/// USe this to query the effective value.
		/// </summary>
		public T Value
		{
			get
			{
				// our callback?
				if (Inherits &&
					_getInheritedValue.Target != null)
					{
						try
						{
							NMMap map = _undoManagerProvider as NMMap;
							if (map != null && map.IsLoading)
								return _value;
							else
								return _getInheritedValue();
						}
						catch (NullReferenceException e)
						{
							// can happen when this is called within the graphic's constructor
							// (for example in NMTextMaxWidth.get_Value() within the parent constructor
							//  where not everything is initialised or is null)
							MineTro.Utils.Logging.Logger.Shared.Log(MineTro.Utils.Logging.LogSeverity.Warning,
													  "exception when trying to read inherited value - internal value is used instead",
													  e);
						}
					}
				return _value;
			}
			set
			{
				// validate
				// UGLY solution, but we found not nice way to
				// access the old value from inside SetValue :-(
				if (_validateValue != null)
					_validateValue(Value, value);

				// default, as above
				using (UndoManager.BeginGroup(_undoManagerProvider,
					string.Format(MineTro.Data.MsgStr.ChangeX, _friendlyObjectName)))
				{
					// notify observer
					OnObjectChanging();

					// disable the inheritance
					Inherits = false;

					// remember old value
					T oldValue = _value;

					UndoManager.Add(_undoManagerProvider,
						new SimpleAction(
							delegate
							{
								Value = oldValue;
							}));

					// set the new value
					_value = value;

					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets/Sets whether we are inheriting from our owner, or not.
		/// </summary>
		public bool Inherits
		{
			get
			{
				return _inherits;
			}
			set
			{
				if (_inherits != value)
				{
					using (UndoManager.BeginGroup(_undoManagerProvider))
					{
						// notify observer
						OnObjectChanging();

						// remember old value
						bool oldValue = _inherits;

						UndoManager.Add(_undoManagerProvider,
							new MineTro.Utils.SimpleAction(
								delegate
								{
									Inherits = oldValue;
								}));

						// set the new value
						_inherits = value;

						OnInheritsChanged();
						OnObjectChanged();
					}
				}
			}
		}

		/// <summary>
		/// Occurs when the value is going to be set.
		/// </summary>
		public event EventHandler ObjectChanging;
		
		/// <summary>
		/// Notifies the listeners for ObjectChanging.
		/// </summary>
		protected virtual void OnObjectChanging()
		{
			if (ObjectChanging != null)
					ObjectChanging(this, EventArgs.Empty);
		}		
		
		/// <summary>
		/// Occurs if the value has been set.
		/// </summary>
		public event EventHandler ObjectChanged;
		
		/// <summary>
		/// Notifies the listeners for ObjectChanged.
		/// </summary>
		protected virtual void OnObjectChanged()
		{
			if (ObjectChanged != null)
					ObjectChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Event if "Inherits"-state has been changed.
		/// </summary>
		public event EventHandler<MineTro.Utils.GenericEventArgs<bool>> InheritsChanged;

		/// <summary>
		/// Notifies the listeners for InheritsChanged.
		/// </summary>
		protected virtual void OnInheritsChanged()
		{
			if (InheritsChanged != null)
				InheritsChanged(this, new MineTro.Utils.GenericEventArgs<bool>(Inherits));
		}
		
	}
}
