/*
 * Models a project resource whose ID, name and short name are stored in an XmlBackedDictionary
 * through attached properties. Those properties are registered once in the static constructor, and
 * the accessors read and write them through the base class. Equality and hashing depend only on
 * ResourceID.
 */
using System;
using MineTro.Extensibility;
using MineTro.Utils;

namespace MineTro.Data.ProjectManagement
{
	public class ProjectResource : AttachedBaseObject
	{
		XmlBackedDictionary _backingStore;

		public ProjectResource(IUndoSource parent, XmlBackedDictionary store) : base(parent, store)
		{
			_backingStore = store;
			// An ID already present in the store is kept; only a missing or empty one is replaced
			// by a new GUID string. This gives Equals and GetHashCode a value to work with.
			if(String.IsNullOrEmpty(ResourceID))
			{
				ResourceID = Guid.NewGuid().ToString();
			}
		}

		private static AttachedProperty resourceIDProperty, resourceNameProperty, shortNameProperty;

		static ProjectResource()
		{
			resourceIDProperty = AttachedProperty.RegisterProperty("ResourceID", "MineTro.Data.ProjectManagement.ProjectResource", typeof(string));
			resourceNameProperty = AttachedProperty.RegisterProperty("ResourceName", "MineTro.Data.ProjectManagement.ProjectResource", typeof(string));
			shortNameProperty = AttachedProperty.RegisterProperty("ShortName", "MineTro.Data.ProjectManagement.ProjectResource", typeof(string));
		}

		public string ResourceID
		{
			get
			{
				return GetValue<string>(resourceIDProperty);
			}
			set
			{
				SetValue(resourceIDProperty, value);
			}
		}
		
		public string ResourceName
		{
			get
			{
				return GetValue<string>(resourceNameProperty);
			}
			set
			{
				SetValue(resourceNameProperty, value);
			}
		}


		public string ShortName
		{
			get
			{
				return GetValue<string>(shortNameProperty);
			}
			set
			{
				SetValue(shortNameProperty, value);
			}
		}


		public override bool Equals(object obj)
		{
			ProjectResource o = obj as ProjectResource;
			if ( o == null)
				return false;
			// Two resources with the same ResourceID are equal even when their names differ.
			return o.ResourceID == ResourceID;
		}

		public override int GetHashCode()
		{
			return this.ResourceID.GetHashCode();
		}


		public enum CostValueTypeEnum
		{
			PerUse,
			PerHour
		}


	}
}
