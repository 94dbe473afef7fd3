/*
 * Holds the map's screenwriting options: page flags and texts for dialogue and scenes, the
 * automatic character option and the scene continuation option. InitializeScreenwritingFields
 * seeds them from the preferences, and every property then follows one setter pattern: ignore an
 * equal value, open an undo group, mark the map dirty, register an undo lambda that restores the
 * old value, store and notify. ReadScreenwritingDataFromXml and WriteScreenwritingDataToXml move
 * the same values to and from child elements of the map's XML under matching element names.
 */
using System;
using System.Xml;
using System.Xml.XPath;

using MineTro.Utils;
using MineTro.Search;
using MineTro.Data.Utils;

namespace MineTro.Data
{
    public partial class NMMap : IScreenwritingSettings
    {
        /// <summary>
        /// Called while the map is constructed; each value goes through its public setter, so one
        /// that differs from the field's default also marks the map dirty, records undo and raises
        /// its event, and the constructor later sets IsDefault, which clears that dirty flag.
        /// </summary>
        void InitializeScreenwritingFields()
        {
            IsSwDialogueBOPage = NMPreferences.Instance.IsSwDialogueBOPage;
            SwDialogueBOPageText = NMPreferences.Instance.SwDialogueBOPageText;
            IsSwDialogueTONPage = NMPreferences.Instance.IsSwDialogueTONPage;
            SwDialogueTONPageText = NMPreferences.Instance.SwDialogueTONPageText;
            IsSwDialogueAutoChar = NMPreferences.Instance.IsSwDialogueAutoChar;

            IsSwSceneBOPage = NMPreferences.Instance.IsSwSceneBOPage;
            SwSceneBOPageText = NMPreferences.Instance.SwSceneBOPageText;
            IsSwSceneTONPage = NMPreferences.Instance.IsSwSceneTONPage;
            SwSceneTONPageText = NMPreferences.Instance.SwSceneTONPageText;
            IsSceneContNoSwitch = NMPreferences.Instance.IsSceneContNoSwitch;
        }

        private bool _isSwDialogueBOPage;
        public virtual bool IsSwDialogueBOPage
        {
            get
            {
                return _isSwDialogueBOPage;
            }
            set
            {
                // Object.Equals compares booleans and strings by value (and null with null), so
                // assigning the current value is a no-op with no undo entry or event.
                if (Object.Equals(_isSwDialogueBOPage, value))
                    return;

                // The dirty flag, the undo entry and the change all fall in one undo group named
                // after the property.
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "IsSwDialogueBOPage")))
                {
                    this.IsDirty = true;
                    var oldValue = _isSwDialogueBOPage;
                    // Undo calls the setter again with the old value, so undo also marks the map
                    // dirty and raises the event.
                    UndoManager.Add(this, () => { this.IsSwDialogueBOPage = oldValue; });

                    _isSwDialogueBOPage = value;

                    OnIsSwDialogueBOPageChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnIsSwDialogueBOPageChanged(GenericEventArgs<bool> e)
        {
            // The event arguments passed in are not forwarded; handlers get EventArgs.Empty and
            // must read the property for the new value. Every notifier in this file behaves the
            // same way.
            if (IsSwDialogueBOPageChanged != null)
                IsSwDialogueBOPageChanged(this, EventArgs.Empty);
        }

        public event EventHandler IsSwDialogueBOPageChanged;

        private string _swDialogueBOPageText;
        public virtual string SwDialogueBOPageText
        {
            get
            {
                return _swDialogueBOPageText;
            }
            set
            {
                // Same pattern for a string; null and an empty string are different values here,
                // so switching between them is recorded as a change.
                if (Object.Equals(_swDialogueBOPageText, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "SwDialogueBOPageText")))
                {
                    this.IsDirty = true;
                    var oldValue = _swDialogueBOPageText;
                    UndoManager.Add(this, () => { this.SwDialogueBOPageText = oldValue; });

                    _swDialogueBOPageText = value;

                    OnSwDialogueBOPageTextChanged(new GenericEventArgs<string>(value));
                }
            }
        }
        protected virtual void OnSwDialogueBOPageTextChanged(GenericEventArgs<string> e)
        {
            if (SwDialogueBOPageTextChanged != null)
                SwDialogueBOPageTextChanged(this, EventArgs.Empty);
        }

        public event EventHandler SwDialogueBOPageTextChanged;

        private bool _isSwDialogueTONPage;
        public virtual bool IsSwDialogueTONPage
        {
            get
            {
                return _isSwDialogueTONPage;
            }
            set
            {
                // Same setter pattern as IsSwDialogueBOPage, with its own undo group label and
                // event.
                if (Object.Equals(_isSwDialogueTONPage, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "IsSwDialogueTONPage")))
                {
                    this.IsDirty = true;
                    var oldValue = _isSwDialogueTONPage;
                    UndoManager.Add(this, () => { this.IsSwDialogueTONPage = oldValue; });

                    _isSwDialogueTONPage = value;

                    OnIsSwDialogueTONPageChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnIsSwDialogueTONPageChanged(GenericEventArgs<bool> e)
        {
            if (IsSwDialogueTONPageChanged != null)
                IsSwDialogueTONPageChanged(this, EventArgs.Empty);
        }

        public event EventHandler IsSwDialogueTONPageChanged;

        private string _swDialogueTONPageText;
        public virtual string SwDialogueTONPageText
        {
            get
            {
                return _swDialogueTONPageText;
            }
            set
            {
                if (Object.Equals(_swDialogueTONPageText, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "SwDialogueTONPageText")))
                {
                    this.IsDirty = true;
                    var oldValue = _swDialogueTONPageText;
                    UndoManager.Add(this, () => { this.SwDialogueTONPageText = oldValue; });

                    _swDialogueTONPageText = value;

                    OnSwDialogueTONPageTextChanged(new GenericEventArgs<string>(value));
                }
            }
        }
        protected virtual void OnSwDialogueTONPageTextChanged(GenericEventArgs<string> e)
        {
            if (SwDialogueTONPageTextChanged != null)
                SwDialogueTONPageTextChanged(this, EventArgs.Empty);
        }

        public event EventHandler SwDialogueTONPageTextChanged;

        private bool _isSwDialogueAutoChar;
        public virtual bool IsSwDialogueAutoChar
        {
            get
            {
                return _isSwDialogueAutoChar;
            }
            set
            {
                // The automatic character option follows the same pattern; its value is seeded
                // from the preferences like the page options above.
                if (Object.Equals(_isSwDialogueAutoChar, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "IsSwDialogueAutoChar")))
                {
                    this.IsDirty = true;
                    var oldValue = _isSwDialogueAutoChar;
                    UndoManager.Add(this, () => { this.IsSwDialogueAutoChar = oldValue; });

                    _isSwDialogueAutoChar = value;

                    OnIsSwDialogueAutoCharChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnIsSwDialogueAutoCharChanged(GenericEventArgs<bool> e)
        {
            if (IsSwDialogueAutoCharChanged != null)
                IsSwDialogueAutoCharChanged(this, EventArgs.Empty);
        }

        public event EventHandler IsSwDialogueAutoCharChanged;

        private bool _isSwSceneBOPage;
        public virtual bool IsSwSceneBOPage
        {
            get
            {
                return _isSwSceneBOPage;
            }
            set
            {
                // The scene options mirror the dialogue options above, each with its own field,
                // undo entry and event.
                if (Object.Equals(_isSwSceneBOPage, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "IsSwSceneBOPage")))
                {
                    this.IsDirty = true;
                    var oldValue = _isSwSceneBOPage;
                    UndoManager.Add(this, () => { this.IsSwSceneBOPage = oldValue; });

                    _isSwSceneBOPage = value;

                    OnIsSwSceneBOPageChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnIsSwSceneBOPageChanged(GenericEventArgs<bool> e)
        {
            if (IsSwSceneBOPageChanged != null)
                IsSwSceneBOPageChanged(this, EventArgs.Empty);
        }

        public event EventHandler IsSwSceneBOPageChanged;

        private string _swSceneBOPageText;
        public virtual string SwSceneBOPageText
        {
            get
            {
                return _swSceneBOPageText;
            }
            set
            {
                if (Object.Equals(_swSceneBOPageText, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "SwSceneBOPageText")))
                {
                    this.IsDirty = true;
                    var oldValue = _swSceneBOPageText;
                    UndoManager.Add(this, () => { this.SwSceneBOPageText = oldValue; });

                    _swSceneBOPageText = value;

                    OnSwSceneBOPageTextChanged(new GenericEventArgs<string>(value));
                }
            }
        }
        protected virtual void OnSwSceneBOPageTextChanged(GenericEventArgs<string> e)
        {
            if (SwSceneBOPageTextChanged != null)
                SwSceneBOPageTextChanged(this, EventArgs.Empty);
        }

        public event EventHandler SwSceneBOPageTextChanged;

        private bool _isSwSceneTONPage;
        public virtual bool IsSwSceneTONPage
        {
            get
            {
                return _isSwSceneTONPage;
            }
            set
            {
                if (Object.Equals(_isSwSceneTONPage, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "IsSwSceneTONPage")))
                {
                    this.IsDirty = true;
                    var oldValue = _isSwSceneTONPage;
                    UndoManager.Add(this, () => { this.IsSwSceneTONPage = oldValue; });

                    _isSwSceneTONPage = value;

                    OnIsSwSceneTONPageChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnIsSwSceneTONPageChanged(GenericEventArgs<bool> e)
        {
            if (IsSwSceneTONPageChanged != null)
                IsSwSceneTONPageChanged(this, EventArgs.Empty);
        }

        public event EventHandler IsSwSceneTONPageChanged;

        private string _swSceneTONPageText;
        public virtual string SwSceneTONPageText
        {
            get
            {
                return _swSceneTONPageText;
            }
            set
            {
                if (Object.Equals(_swSceneTONPageText, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "SwSceneTONPageText")))
                {
                    this.IsDirty = true;
                    var oldValue = _swSceneTONPageText;
                    UndoManager.Add(this, () => { this.SwSceneTONPageText = oldValue; });

                    _swSceneTONPageText = value;

                    OnSwSceneTONPageTextChanged(new GenericEventArgs<string>(value));
                }
            }
        }
        protected virtual void OnSwSceneTONPageTextChanged(GenericEventArgs<string> e)
        {
            if (SwSceneTONPageTextChanged != null)
                SwSceneTONPageTextChanged(this, EventArgs.Empty);
        }

        public event EventHandler SwSceneTONPageTextChanged;

        private bool _isSceneContNoSwitch;
        public virtual bool IsSceneContNoSwitch
        {
            get
            {
                return _isSceneContNoSwitch;
            }
            set
            {
                // Seeded from the preferences like the others and written last by
                // WriteScreenwritingDataToXml.
                if (Object.Equals(_isSceneContNoSwitch, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "IsSceneContNoSwitch")))
                {
                    this.IsDirty = true;
                    var oldValue = _isSceneContNoSwitch;
                    UndoManager.Add(this, () => { this.IsSceneContNoSwitch = oldValue; });

                    _isSceneContNoSwitch = value;

                    OnIsSceneContNoSwitchChanged(new GenericEventArgs<bool>(value));
                }
            }
        }
        protected virtual void OnIsSceneContNoSwitchChanged(GenericEventArgs<bool> e)
        {
            if (IsSceneContNoSwitchChanged != null)
                IsSceneContNoSwitchChanged(this, EventArgs.Empty);
        }

        public event EventHandler IsSceneContNoSwitchChanged;

        #region Read / Write functions

        /// <summary>
        /// Each element is optional: a missing one leaves the current value, which after
        /// construction is the preference value. Paths are relative to the navigator, which ReadXml
        /// passes as the root of the map document.
        /// </summary>
        public void ReadScreenwritingDataFromXml(XPathNavigator navigator)
        {
            XPathNavigator node;

            node = navigator.SelectSingleNode("NMMap/isSwDialogueBOPage");
            if (node != null)
            {
                // Booleans are parsed from the element's subtree by NMXmlHelper.ReadBoolean; the
                // string options below take the node's text value instead.
                this.IsSwDialogueBOPage = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("NMMap/swDialogueBOPageText");
            if (node != null)
            {
                // An empty element gives an empty string, not null.
                this.SwDialogueBOPageText = node.Value;
            }
            node = navigator.SelectSingleNode("NMMap/isSwDialogueTONPage");
            if (node != null)
            {
                this.IsSwDialogueTONPage = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("NMMap/swDialogueTONPageText");
            if (node != null)
            {
                this.SwDialogueTONPageText = node.Value;
            }
            node = navigator.SelectSingleNode("NMMap/isSwDialogueAutoChar");
            if (node != null)
            {
                this.IsSwDialogueAutoChar = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }

            // Scene options are read in the same order in which they are written.
            node = navigator.SelectSingleNode("NMMap/isSwSceneBOPage");
            if (node != null)
            {
                this.IsSwSceneBOPage = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("NMMap/swSceneBOPageText");
            if (node != null)
            {
                this.SwSceneBOPageText = node.Value;
            }
            node = navigator.SelectSingleNode("NMMap/isSwSceneTONPage");
            if (node != null)
            {
                this.IsSwSceneTONPage = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
            node = navigator.SelectSingleNode("NMMap/swSceneTONPageText");
            if (node != null)
            {
                this.SwSceneTONPageText = node.Value;
            }
            node = navigator.SelectSingleNode("NMMap/isSceneContNoSwitch");
            if (node != null)
            {
                this.IsSceneContNoSwitch = NMXmlHelper.ReadBoolean(node.ReadSubtree());
            }
        }

        /// <summary>
        /// All ten values are written every time, with element names identical to the ones read
        /// above; WriteXml calls this inside the NMMap element after the other map data.
        /// </summary>
        public void WriteScreenwritingDataToXml(XmlWriter writer)
       {
            NMXmlHelper.WriteBoolean(writer, "isSwDialogueBOPage", this.IsSwDialogueBOPage);
            NMXmlHelper.WriteString(writer, "swDialogueBOPageText", this.SwDialogueBOPageText);

            NMXmlHelper.WriteBoolean(writer, "isSwDialogueTONPage", this.IsSwDialogueTONPage);
            NMXmlHelper.WriteString(writer, "swDialogueTONPageText", this.SwDialogueTONPageText);
            NMXmlHelper.WriteBoolean(writer, "isSwDialogueAutoChar", this.IsSwDialogueAutoChar);

            NMXmlHelper.WriteBoolean(writer, "isSwSceneBOPage", this.IsSwSceneBOPage);
            NMXmlHelper.WriteString(writer, "swSceneBOPageText", this.SwSceneBOPageText);
            NMXmlHelper.WriteBoolean(writer, "isSwSceneTONPage", this.IsSwSceneTONPage);
            NMXmlHelper.WriteString(writer, "swSceneTONPageText", this.SwSceneTONPageText);
            NMXmlHelper.WriteBoolean(writer, "isSceneContNoSwitch", this.IsSceneContNoSwitch);

        }

        #endregion Read / Write functions
    }
}
