/*
 * Keeps a document's view state: the selected map id goes through the attached store, while the
 * editing and presented slides are plain fields. The editing setter moves the IsInEditing flag
 * between slides, and each presented-slide assignment raises CurrentPresentationSlideChanged.
 */
using System;
using MineTro.Extensibility;

using System.Windows;
using Color = System.Windows.Media.Color;
using System.Security.Cryptography;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.Data
{
	public class DocumentView : AttachedBaseObject
	{
		PresentationSlide m_CurrentEditingSlide;
		private static AttachedProperty s_SelectedMapId =
			AttachedProperty.RegisterProperty(null, "aoz", typeof(string));

		public DocumentView(BaseObject node, XmlBackedDictionary store) : base(node, store)
		{
		}
		#region public properties		

		public Document Node { get { return this.UndoParent as Document; } }
		public string SelectedMapId
		{
			get { return GetValue<string>(s_SelectedMapId); }
			set
			{
				using (UndoManager.DisableRegistrations(this))
					SetValue<string>(s_SelectedMapId, value);
			}
		}

		public PresentationSlide CurrentEditingSlide
		{
			get
			{
				return m_CurrentEditingSlide;
			}
			set
			{
				// Returning early on the same slide avoids clearing and then re-setting its flag;
				// moving from slide A to B sets A false then B true, and assigning null only
				// clears A.
				if (m_CurrentEditingSlide == value) return;

				if (m_CurrentEditingSlide != null)
					m_CurrentEditingSlide.IsInEditing = false;

				m_CurrentEditingSlide = value;

				if (m_CurrentEditingSlide != null)
					m_CurrentEditingSlide.IsInEditing = true;
			}
		}

		PresentationSlide m_CurrentPresentationSlide;

		// Raise this event when slide is changed
		public event EventHandler<GenericEventArgs<PresentationSlide>> CurrentPresentationSlideChanged;

		public PresentationSlide CurrentPresentationSlide
		{
			set
			{
				// No equality check here, so assigning the same slide again still raises the
				// event.
				m_CurrentPresentationSlide = value;
				CurrentPresentationSlideChanged.RaiseEvent(this, new GenericEventArgs<PresentationSlide>(m_CurrentPresentationSlide));
			}
			get { return m_CurrentPresentationSlide; }
		}
		#endregion		
	}

}
