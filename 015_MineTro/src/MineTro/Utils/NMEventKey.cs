/*
 * Identifies an event by its name, target type and handler delegate type, with value equality so
 * that it can serve as a dictionary or set key. Instances are built only inside this assembly.
 */
using System;

namespace MineTro.Utils
{
    public sealed class NMEventKey
    {
        private readonly string _eventName;
        private readonly Type _targetElement;
        private readonly Type _delegateType;

        /// <summary>
        /// All three parts must be non-null, which lets Equals and GetHashCode use them without
        /// null checks.
        /// </summary>
        internal NMEventKey(string eventName, Type targetElement, Type delegateType)
        {
            if (eventName == null)
            {
                throw new ArgumentNullException("eventName");
            }
            if (targetElement == null)
            {
                throw new ArgumentNullException("targetElement");
            }
            if (delegateType == null)
            {
                throw new ArgumentNullException("delegateType");
            }
            _eventName = eventName;
            _targetElement = targetElement;
            _delegateType = delegateType;
        }

        public string EventName
        {
            get
            {
                return _eventName;
            }
        }

        public Type Target
        {
            get
            {
                return _targetElement;
            }
        }

        public Type DelegateType
        {
            get
            {
                return _delegateType;
            }
        }

        public override bool Equals(object obj)
        {
            NMEventKey key = obj as NMEventKey;
            if (key != null)
            {
                // Names compare ordinally and case-sensitively, and types compare as types, so
                // same-named types from different namespaces make different keys.
                return (
                        _eventName == key._eventName 
                        && 
                        _targetElement.Equals(key._targetElement) 
                        && 
                        _delegateType.Equals(key._delegateType));
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal keys give equal hashes because every part that Equals compares is folded in.
            return _eventName.GetHashCode() ^ _targetElement.GetHashCode() ^ _delegateType.GetHashCode();
        }

        public override string ToString()
        {
            // Uses the short type names, so two distinct keys can print the same text.
            return string.Format(
                    "Key: name={0}; type={1}; handler={2}",
                    _eventName,
                    _targetElement.Name,
                    _delegateType.Name
                  );
        }
    }
}
