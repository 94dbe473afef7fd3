/*
 * Holds one tutorial's id, title, description, document URI, image and progress state. Only
 * changes to State raise an event, StateChanged, which carries the new state. The other setters
 * just store the value when it differs.
 */
using System;
using System.Drawing;
using System.Xml.Schema;

using MineTro.Utils;

namespace MineTro.GUI.Tutor {
	public class TutorialData {
		
		private string _id;
		private string _title;

		private string _description;
		private string _url;

		private Image _image;
		
		private TutorialState _state;

		public TutorialData() {
		}
		
		public string ID {
			get {
				return _id;
			}
			set {
				if (_id != value) {
					_id = value;
				}
			}
		}
		
		public string Title {
			get {
				return _title;
			}
			set {
				if (_title != value) {
					_title = value;
				}
			}
		}

		public string Description {
			get {
				return _description;
			}
			set {
				if (_description != value) {
					_description = value;
				}
			}
		}

		public string DocumentUri {
			get {
				return _url;
			}
			set {
				if (_url != value) {
					_url = value;
				}
			}
		}

		public Image Image {
			get {
				return _image;
			}
			set {
				if (_image != value) {
					_image = value;
				}
			}
		}
		
		public virtual TutorialState State {
			get {
				return _state;
			}
			set {
				// Setting the same state again returns early, so no event fires for a no-op
				// assignment.
				if (object.Equals(_state, value)) {
					return;
				}
				_state = value;
				OnStateChanged(new GenericEventArgs<TutorialState>(value));
			}	
		}
		
		/// <summary>
		/// Virtual so subclasses can react to or change notification; the event is raised only when
		/// a handler is attached.
		/// </summary>
		protected virtual void OnStateChanged(GenericEventArgs<TutorialState> e) {
			if (StateChanged != null) {
				StateChanged (this, e);
			}
		}
		
		public event EventHandler<GenericEventArgs<TutorialState>> StateChanged;
		
		/// <summary>
		/// NotStarted is 0, so a new TutorialData starts in this state until set otherwise.
		/// </summary>
		public enum TutorialState {
			NotStarted = 0,
			Started,
			Completed
		}
	}

}
