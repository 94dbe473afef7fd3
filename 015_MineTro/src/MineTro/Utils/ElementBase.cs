using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;
using MineTro.Utils;

namespace MineTro.Utils
{
	/// <summary>
	/// This is the base class from which all elements derive.
	/// This class is useful to provide event handlers capability
	/// as well as provide a way to new properties to existing instances.
	///  
	/// - Attached properties
	/// 
	/// - Dynamic registering of events
	/// 
	/// - Add new event handler
	/// 
	/// - Remove event handler
	/// 
	/// - Raise event
	/// 
	/// </summary>
	[Serializable]
	public class ElementBase
	{
		#region static methods
		
		/// <summary>
		/// Every event is identified by a unique NMEventKey.
		/// This method creates a new Event key to represent a routed event.
		/// An event that is registered with ElementBase in this method, 
		/// become available for use on all ElementBase instances.
		/// </summary>
		/// <param name="name">The name of the event</param>
		/// <param name="target">The owner of the event. 
		/// The type of the object on which this event is declared</param>
		/// <param name="delegateType">Type of the event handler delegate</param>
		/// <returns>Instance of NMEventKey</returns>
		protected static NMEventKey RegisterEvent(string name, Type target, Type delegateType)
		{
			lock (_AllEvents)
			{
				NMEventKey key = new NMEventKey(name, target, delegateType);
				NMEventKey conflicting;
				if (!_AllEvents.TryGetValue(key, out conflicting))
				{
					// No conflict, so register the new event
					conflicting = key;
					_AllEvents[key] = key;
				}

				return conflicting;
			}
		}

		/// <summary>
		/// Container of all registered events in the system.  This list
		/// exists outside of any specific ElementBase instance to avoid the
		/// additional space requirement for each instance.
		/// </summary>
		private static Dictionary<NMEventKey, NMEventKey> _AllEvents = new Dictionary<NMEventKey, NMEventKey>();
		
		#endregion

		#region Fields

		private ElementBase _parentElement;
		private Dictionary<NMEventKey, List<Delegate>> _eventHandlers;
		private Dictionary<AttachedElementBaseProperty, object> attachedproperties;

		#endregion

		#region Properties

		/// <summary>
		/// This virtual property returns the parent element.
		/// Wherever this property is overriden, the parent element should be returned.
		/// </summary>
		public virtual ElementBase ParentElement
		{
			get
			{
				return _parentElement;
			}
			protected set
			{
				_parentElement = value;
			}
		}

		#endregion

		#region Public class methods

		#region AddHandler and RemoveHandler

		/// <summary>
		/// Adds a handler for the specified event.
		/// </summary>
		/// <param name="eventKey">The event to handle</param>
		/// <param name="handler">The handler to be invoked</param>
		public void AddHandler(NMEventKey eventKey, Delegate handler)
		{
			if (eventKey == null)
			{
				throw new ArgumentNullException("eventKey");
			}
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			if (!eventKey.DelegateType.IsAssignableFrom(handler.GetType()))
			{
				throw new ArgumentException("handler");
			}

			lock (this)
			{
				if (_eventHandlers == null)
				{
					_eventHandlers = new Dictionary<NMEventKey, List<Delegate>>();
				}

				List<Delegate> handlers;
				_eventHandlers.TryGetValue(eventKey, out handlers);
				if (handlers == null)
				{
					_eventHandlers[eventKey] = handlers = new List<Delegate>();
				}
				handlers.Add(handler);
			}
		}

		/// <summary>
		/// Removes the specified handler for the specified event
		/// </summary>
		/// <param name="eventKey">The event the handler is attached to</param>
		/// <param name="handler">The handler to be removed</param>
		public void RemoveHandler(NMEventKey eventKey, Delegate handler)
		{
			if (eventKey == null)
			{
				throw new ArgumentNullException("eventKey");
			}
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			if (_eventHandlers == null)
			{
				return;
			}

			lock (this)
			{
				if (_eventHandlers == null)
				{
					return;
				}
				List<Delegate> handlers;
				_eventHandlers.TryGetValue(eventKey, out handlers);
				if (handlers == null)
				{
					return;
				}
				handlers.Remove(handler);
				if (handlers.Count == 0)
				{
					_eventHandlers.Remove(eventKey);
					if (_eventHandlers.Count == 0)
					{
						_eventHandlers = null;
					}
				}
			}
		}
		#endregion

		#region RaiseEvent
		/// <summary>
		/// This method raises provided event.
		/// 
		/// Invoking RaiseEvent on a given element causes the event specified by eventKey[parameter 1] 
		/// to be raised on that element and then on all of its parents, following ParentElement
		/// until the root of the element tree is reached.
		/// 
		/// Information specified by the caller in arg consists of information specific to individual event 
		/// types. Event handlers invoked during this call are passed this same data.
		/// </summary>
		/// <param name="eventKey">Event that is to be raised</param>
		/// <param name="arg">NMEventArg containing information that is specific to individual event type</param>
		protected void RaiseEvent(NMEventKey eventKey, NMEventArg arg)
		{		
			if (eventKey == null)
			{
				throw new ArgumentNullException("eventKey");
			}
			if (arg == null)
			{
				throw new ArgumentNullException("arg");
			}
			else
			{
				arg.Target = this;
			}

			ElementBase nextElement = this;
			do
			{
				nextElement.InvokeHandlers(eventKey, arg);
				nextElement = nextElement.ParentElement;
			} while (nextElement != null);// Perform route
		}
		#endregion

		private void InvokeHandlers(NMEventKey c, NMEventArg d)
		{
			Delegate[] snapshot;
			lock (this)
			{
				if (_eventHandlers == null)
				{
					return;
				}

				List<Delegate> handlers;
				bool handlersFound = _eventHandlers.TryGetValue(c, out handlers);
				if(handlers == null)
				{
					return;
				}
				snapshot = handlers.ToArray();
			}

			d.Source = this;

			// Invoke all the handlers now
			foreach (Delegate h in snapshot)
			{
				h.DynamicInvoke(new object[] { d.Source, d });
			}
		}

		#region GetValue
		/// <summary>
		/// This method returns the value of the specified attached property.
		/// </summary>
		/// <param name="aebp">Instance of the property</param>
		/// <returns>Current value of the property</returns>
		public object GetValue(AttachedElementBaseProperty aebp)
		{
			if (aebp == null)
			{
				throw new ArgumentNullException("aebp");
			}

			if (attachedproperties == null)
			{
				return aebp.DefaultValue;
			}

			object value;
			if(attachedproperties.TryGetValue(aebp, out value))
			{
				return value;
			}
			
			return aebp.DefaultValue;
		}
		#endregion

		#region SetValue
		/// <summary>
		/// Sets the specified value to the attached property
		/// </summary>
		/// <param name="aebp">Instance of the property</param>
		/// <param name="value">Value to be set.  This should be valid for the property</param>
		public void SetValue(AttachedElementBaseProperty aebp, object value)
		{
			if (aebp == null)
			{
				throw new ArgumentNullException("aebp");
			}

			if (!aebp.IsValidValue(value))
			{
				throw new ArgumentException("Argument_NotValidValue");
			}

			if (attachedproperties == null)
			{
				attachedproperties = new Dictionary<AttachedElementBaseProperty, object>();
			}

			attachedproperties[aebp] = value;
		}
		#endregion

		#region ResetValue
		/// <summary>
		/// The method resets the value of the given property to its default value.
		/// </summary>
		/// <param name="aebp">Instance of the property</param>
		public void ResetValue(AttachedElementBaseProperty aebp)
		{
			if (aebp == null)
			{
				throw new ArgumentNullException("aebp");
			}
			if (attachedproperties == null)
			{
				return;
			}

			attachedproperties.Remove(aebp);

			if (attachedproperties.Count == 0)
			{
				attachedproperties = null;
			}
		}
		#endregion
		#endregion
	}
}
