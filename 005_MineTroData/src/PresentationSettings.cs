/*
 * Stores a document's presentation options as attached properties on a presentationSettings
 * element: title, subtitle, DisplayTime, TwitterSearch, an array of ScrollingText lines,
 * SpreadTheWord and IsHidden. Only IsHidden carries a change callback, which copies the new value
 * onto the parent document's welcome-screen slide so the two flags stay in step.
 */
using System.Xml.Linq;
using MineTro.Extensibility;

namespace MineTro.Data
{
	public class PresentationSettings : BaseObject
	{
        public PresentationSettings()
            : base("presentationSettings")
        { }

        internal PresentationSettings(XElement element)
            : base(element)
        { }

        #region Properties

        public static AttachedProperty TitleProperty = AttachedProperty.RegisterProperty("Title", "Title", typeof(string));
        public string Title
        {
            get { return GetValue<string>(TitleProperty); }
            set { SetValue<string>(TitleProperty, value); }
        }

        public static AttachedProperty SubTitleProperty = AttachedProperty.RegisterProperty("SubTitle", "SubTitle", typeof(string));
        public string SubTitle
        {
            get { return GetValue<string>(SubTitleProperty); }
            set { SetValue<string>(SubTitleProperty, value); }
        }

        /// <summary>
        /// DisplayTime reads true while unset; SpreadTheWord below reads false, and the remaining
        /// properties carry no default metadata.
        /// </summary>
        public static AttachedProperty DisplayTimeProperty = AttachedProperty.RegisterProperty("DisplayTime", "DisplayTime", typeof(bool), new AttachedPropertyMetadata(true));
        public bool DisplayTime
        {
            get { return GetValue<bool>(DisplayTimeProperty); }
            set { SetValue<bool>(DisplayTimeProperty, value); }
        }

        public static AttachedProperty TwitterSearchProperty = AttachedProperty.RegisterProperty("TwitterSearch", "TwitterSearch", typeof(string));
        public string TwitterSearch
        {
            get { return GetValue<string>(TwitterSearchProperty); }
            set { SetValue<string>(TwitterSearchProperty, value); }
        }

        public static AttachedProperty ScrollingTextProperty = AttachedProperty.RegisterProperty("ScrollingText", "ScrollingText", typeof(string[]));
        public string[] ScrollingText
        {
            get { return GetValue<string[]>(ScrollingTextProperty); }
            set { SetValue<string[]>(ScrollingTextProperty, value); }
        }

        public static AttachedProperty SpreadTheWordProperty = AttachedProperty.RegisterProperty("SpreadTheWord", "SpreadTheWord", typeof(bool), new AttachedPropertyMetadata(false));
        public bool SpreadTheWord
        {
            get { return GetValue<bool>(SpreadTheWordProperty); }
            set { SetValue<bool>(SpreadTheWordProperty, value); }
        }

		public static AttachedProperty IsHiddenProperty = AttachedProperty.RegisterProperty("IsHidden", "IsHidden", typeof(bool), new AttachedPropertyMetadata(IsHiddenChangedCallback));
		public bool IsHidden
		{
			get { return GetValue<bool>(IsHiddenProperty); }
			set { SetValue<bool>(IsHiddenProperty, value); }
		}

		/// <summary>
		/// The callback is static, so it casts sender back to PresentationSettings and hands off to
		/// the instance method.
		/// </summary>
		static void IsHiddenChangedCallback(object sender, AttachedPropertyChangedEventArgs e)
		{
			PresentationSettings settings = (PresentationSettings)sender;
			settings.OnIsHiddenChanged();
		}
		
		/// <summary>
		/// Parent must be a Document: any other parent makes the cast throw InvalidCastException,
		/// and a null parent fails on the slide access.
		/// </summary>
		void OnIsHiddenChanged()
		{
			Document document = (Document)Parent;
			document.WelcomeScreenSlide.IsHidden = IsHidden;
		}
		#endregion
	}
}
