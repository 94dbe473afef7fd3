/*
 * Holds the header and footer settings as attached properties and, the first time either is read,
 * creates a child settings object and stores it. GetStringValues writes both under one root
 * element, and AssignStringValues reads such text back into the existing objects, so both methods
 * must use the same element names.
 */
using System.Xml;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Extensibility;

namespace MineTro.Data
{
	public class PrintSettings : AttachedBaseObject
	{
        public static AttachedProperty FooterSettingProperty = AttachedProperty.RegisterProperty("print-footers", "PrintFooterSettings", typeof(FooterOrHeaderSettings));
        public static AttachedProperty HeaderSettingProperty = AttachedProperty.RegisterProperty("print-headers", "PrintHeaderSettings", typeof(FooterOrHeaderSettings));
		
        public PrintSettings(IUndoSource undoSource, XmlBackedDictionary store)
			: base(undoSource, store)
		{
            
		}

        public FooterOrHeaderSettings FooterSettings
        {
            get
            {
                // When a settings object is already stored it is returned as is, so each later
                // read gets the same instance.
                var settings = GetValue<FooterOrHeaderSettings>(FooterSettingProperty);
                if (settings == null)
                {
                    settings = (FooterOrHeaderSettings)CreateChildObject(typeof(FooterOrHeaderSettings), "PrintFooterSettings");
                    SetValue<FooterOrHeaderSettings>(FooterSettingProperty, settings);
                }
                return settings;
            }
            set { SetValue<FooterOrHeaderSettings>(FooterSettingProperty, value); }
        }

        public FooterOrHeaderSettings HeaderSettings
        {
            get
            {
                var settings = GetValue<FooterOrHeaderSettings>(HeaderSettingProperty);
                if (settings == null)
                {
                    settings = (FooterOrHeaderSettings)CreateChildObject(typeof(FooterOrHeaderSettings), "PrintHeaderSettings");
                    SetValue<FooterOrHeaderSettings>(HeaderSettingProperty, settings);
                }
                return settings;
            }
            set { SetValue<FooterOrHeaderSettings>(HeaderSettingProperty, value); }
        }

        /// <summary>
        /// Reading HeaderSettings and FooterSettings here creates any missing settings object, so
        /// the text always has both elements.
        /// </summary>
        public string GetStringValues()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<root />");

            var headerElement = document.CreateElement(nameof(HeaderSettings));
            document.DocumentElement.AppendChild(headerElement);
            HeaderSettings.SaveToXml(headerElement);

            var footerElement = document.CreateElement(nameof(FooterSettings));
            document.DocumentElement.AppendChild(footerElement);
            FooterSettings.SaveToXml(footerElement);

            return document.OuterXml;
        }

        public void AssignStringValues(string values)
        {
            var document = new XmlDocument();
            // With the resolver cleared, external resources the text refers to are not fetched
            // while loading.
            document.XmlResolver = null;
            document.LoadXml(values);
            // Only the first element with each name is read, and the text must hold both; the
            // property getters create any missing target object before reading.
            HeaderSettings.ReadFromXml((XmlElement) document.GetElementsByTagName(nameof(HeaderSettings))[0]);
            FooterSettings.ReadFromXml((XmlElement)document.GetElementsByTagName(nameof(FooterSettings))[0]);
        }
    }
}
