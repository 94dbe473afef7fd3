namespace MineTro.Data {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using MineTro.Extensibility;
    using MineTro.Utils;
    using MineTro.Utils.Collections.Generic;
    using MineTro.Utils.Logging;

    /// <summary>
    /// Contains a dictionary backed by an XML structure.
    /// </summary>
    public class XmlBackedDictionary : UndoableDictionary<string, object>, IPersistedXmlStore {
        #region Private Static Members
        /// <summary>
        /// Attribute prefix to extract values from attribute nodes.
        /// <example>
        /// Attribute : {attribute}:text
        /// </example>
        /// </summary>
        private const string c_AttributePrefix = "{attribute}:";
        /// <summary>
        /// Token used for dictionary values that are null, or are represented by delete XML nodes or empty XML nodes.
        /// </summary>
        private static readonly object _dictionaryValueForNull = new object();
        #endregion // Private Static Members
        #region Private Member Fields
        /// <summary>
        /// List of keys which the data has already been read for.
        /// </summary>
        private readonly List<string> _keysWithDataAlreadyRead = new List<string>();

        /// <summary>
        /// Occurs when the value for one of the keys changes.
        /// </summary>
        private event EventHandler<ValueForKeyChangedArgs> _valueChanged;

        private XElement _data;
        private bool _isReadingValueForKey;
        #endregion // Private Member Fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlBackedDictionary"/> class.
        /// </summary>
        /// <param name="undoSource">Source is the object that manages the lifetimes of all tracked properties (i.e. it is used to store UndoManagerProperties on the object as an attached property).</param>
        /// <param name="node">Backing XML node.</param>
        public XmlBackedDictionary(IUndoSource undoSource, XElement node)
            : base(undoSource) {
            Element = node;
        }
        #endregion // Constructor

        #region Public Properties
        /// <summary>
        /// Gets the backing XML source.
        /// </summary>
        /// <value>The data.</value>
        internal XElement Element {
            get { return _data; } private set { _data = value; }
        }

        /// <summary>
        /// Gets or sets the undo source that was used to construct this object.
        /// </summary>
        /// <value>The undo source.</value>
        internal IUndoSource UndoSourceOverride {
            get { return base.UndoSource; } set { base.UndoSource = value; }
        }
        #endregion // Public Properties

        #region Change Notifications
        /// <summary>
        /// Raises the value changed notifications for the specified key.
        /// </summary>
        protected override void OnValueChanged(string key) {
            if (IsReadingValueForKey) {
                return;
            }

            base.OnValueChanged(key);
            _valueChanged.RaiseEvent(this, new ValueForKeyChangedArgs(key));
            ValueChanged.RaiseEvent(this, new GenericEventArgs<string>(key));
        }

        /// <summary>
        /// Occurs when the value for one of the keys changes; the argument is the key.
        /// </summary>
        public event EventHandler<GenericEventArgs<string>> ValueChanged;
        #endregion // Change Notifications

        #region Public Methods
        /// <summary>
        /// Sets the value for the specified key.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public virtual void SetValue<T>(string key, T value) {
            if (String.IsNullOrEmpty(key)) {
                return;
            }

            bool containsKey = ContainsKey(key);

            if (containsKey) {
                //See if the dictionary contains an value for the key.
                object dictionaryValue = this[key];
                if (dictionaryValue != XmlBackedDictionary._dictionaryValueForNull) {
                    //The dictionary already contained an actual value.
                    //If it equals the new value, we don't need to set it again.
                    T oldValue = this.GetValue<T>(key);
                    if (Object.Equals(oldValue, value)) {
                        //Replacing an actual value with the same actual value, don't need to do anything.
                        return;
                    }
                }
            }

            //Requires updating a value, so we'll remove it from the collection of keys with data already read.
            _keysWithDataAlreadyRead.Remove(key);

            this[key] = value;
        }

        /// <summary>
        /// Gets the value for the specified key, or cast to default(T) if key doesn't exist.
        /// </summary>
        /// <param name="key">The key.</param>
        public T GetValue<T>(string key) {
            return this.GetValue(key, default(T));
        }

        private bool IsReadingValueForKey {
            get { return _isReadingValueForKey; }
            set { _isReadingValueForKey = value; }
        }

        /// <summary>
        /// Gets the value for the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value. This is the default value that is returned if the key doesn't exist in the original dictionary or XML.</param>
        public virtual T GetValue<T>(string key, T defaultValue) {
            if (ContainsKey(key)) {
                //Values read from dictionary.
                object value = this[key];
                if (value is T) {
                    return (T)value;
                }

                //Stored value has a different type than expected.
                //We'll have to pretend the dictionary was empty.
                return defaultValue;
            }

            bool alreadyReadData = _keysWithDataAlreadyRead.Contains(key);
            if (alreadyReadData) {
                //The XML was already checked and held no value.
                return defaultValue;
            }

            try {
                IsReadingValueForKey = true;

                using (UndoManager.DisableRegistrations(this)) {
                    //We have to process the XML the first time we get the value.
                    if (IsAttribute(key)) {
                        //Read as attribute.
                        string attributeName = XmlBackedDictionary.StripAttributePrefix(key);

                        XAttribute attribute = _data.Attribute(attributeName);

                        //Couldn't find an XML value, so we'll use the default value.
                        if (attribute == null) {
                            _keysWithDataAlreadyRead.Add(key);
                            return defaultValue;
                        }

                        //Found an XML attribute, parse the data, and store it.
                        T xmlValue = (T)XmlHelper.ReadSimpleValue(typeof(T), attribute.Value);
                        this.SetValue(key, xmlValue);
                        //Return this value.
                        return xmlValue;
                    }

                    //Normal element.
                    XElement element = _data.Element(key);

                    if (element == null) {
                        //Couldn't find an XML value, so we'll use the default value.
                        _keysWithDataAlreadyRead.Add(key);
                        return defaultValue;
                    }

                    //We found an XML value.
                    //We'll parse it as the type being requested.
                    T read = XmlHelper.Read<T>(element);
                    this.SetValue(key, read);
                    return read;
                }
            }
            catch (Exception ex) {
                Logger.Shared.Log(LogSeverity.Error, "XmlBackedDictionary threw an exception when converting element to type requested on key {0}.", key, ex);
                return defaultValue;
            }
            finally {
                IsReadingValueForKey = false;
            }
        }

        /// <summary>
        /// Removes the key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override bool Remove(string key) {
            //Rather than actually removing the value, we'll set it to null.
            this.RemoveValue(key);
            return true;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear() {
            // Begin Undo Group
            using (UndoManager.BeginGroup(this)) {
                //Remove all values by nulling them.
                foreach (string key in base.Keys.ToArray()) {
                    //Removes the value.
                    this.RemoveValue(key);
                }
            }
        }

        /// <summary>
        /// Removes a key from the Dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        public virtual void RemoveValue(string key) {
            this[key] = XmlBackedDictionary._dictionaryValueForNull;
        }

        /// <summary>
        /// Determines whether the specified key exists.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if the specified key exists; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string key) {
            if (ContainsKey(key)) {
                return this[key] != XmlBackedDictionary._dictionaryValueForNull;
            }

            if (IsAttribute(key)) {
                return _data.Attribute(XmlBackedDictionary.StripAttributePrefix(key)) != null;
            }

            return _data.Element(key) != null;
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Determines whether the specified key is an attribute key (and therefore should be read from an attribute in the XML).
        /// </summary>
        /// <param name="key">The key.</param>
        private static bool IsAttribute(string key) {
            if (String.IsNullOrEmpty(key)) {
                return false;
            }
            return key.StartsWith(c_AttributePrefix, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Strips the attribute prefix of the name.
        /// </summary>
        /// <param name="name">The key name.</param>
        private static string StripAttributePrefix(string name) {
            if (!IsAttribute(name)) {
                return name;
            }

            return name.Remove(0, c_AttributePrefix.Length);
        }

        /// <summary>
        /// Check if the data value is "empty": null, the null token, the same object as the
        /// default value of its type, an empty string or NaN.
        /// </summary>
        /// <param name="data"> The data.</param>
        /// <returns> Whether the data is "empty".</returns>
        private bool IsEmptyData(object data) {
            if (data == null) {
                return true;
            }

            if (data == _dictionaryValueForNull) {
                return true;
            }

            object defaultValue = ExtensionMethods.GetDefaultValue(data.GetType());
            if (data == defaultValue) {
                return true;
            }

            if (data is string) {
                return String.IsNullOrEmpty((string)data);
            }

            if (data is double) {
                return Double.IsNaN((double)data);
            }

            return false;
        }
        #endregion //Private Methods

        #region ICommittableDataSource members
        /// <summary>
        /// Commit any changes.
        /// </summary>
        public void Commit() {
            foreach (KeyValuePair<string, Object> x in this.ToArray()) {
                Object Data;

                bool isEmptyData = this.IsEmptyData(Data = x.Value);
                if (IsAttribute(x.Key)) {
                    string key = XmlBackedDictionary.StripAttributePrefix(x.Key);
                    XAttribute attribute = Element.Attribute(key);
                    if (attribute != null) {
                        if (isEmptyData) {
                            attribute.Remove();
                        }
                        else {
                            string val = attribute.Value;
                            string val2 = XmlHelper.GetStringValue(Data);

                            if (val.Equals(val2)) {
                                continue;
                            }

                            attribute.SetValue(val2);
                        }
                    }
                    else {
                        if (!isEmptyData) {
                            string val2 = XmlHelper.GetStringValue(Data);
                            Element.Add(new XAttribute(key, val2));
                        }
                    }

                    continue;
                }

                {
                    string key = x.Key;
                    XElement element = Element.Element(key);
                    if (element != null) {
                        if (isEmptyData) {
                            element.Remove();
                            continue;
                        }

                        XmlHelper.UpdateGeneric(element, x.Value);
                        continue;
                    }

                    if (!isEmptyData) {
                        XmlHelper.WriteGeneric(Element, key, Data);
                    }
                }

            }
        }
        #endregion //ICommittableDataSource members
        
        #region IPersistedXmlStore members

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer) {
            Element.WriteTo(writer);
        }

        event EventHandler<ValueForKeyChangedArgs> IPersistedXmlStore.ValueChanged {
            add { this._valueChanged += value; }
            remove { this._valueChanged -= value; }
        }
        #endregion IPersistedXmlStore members
    }
}
