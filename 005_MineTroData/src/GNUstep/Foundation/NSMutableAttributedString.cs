/*
 * Stores text attributes in the inherited _formatTags map, keyed by NSRange. Both methods merge
 * into the entry for an equal range or create a new entry, so overlapping but unequal ranges are
 * kept as separate entries.
 */
using System.Collections.Generic;

namespace GNUstep.Foundation
{
    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString()
        {
        }

        /// <summary>
        /// Sets the attributes for the text in the given range. If the range already
        /// has attributes, the new values are merged into them.
        /// </summary>
        public virtual void SetAttributesRange(IDictionary<string, object> attributes, NSRange range)
        {
            bool containsRange = false;

            // Scans the keys with the == operator to decide whether to merge or to create.
            foreach (KeyValuePair<NSRange, Dictionary<string, object>> kvp in _formatTags)
            {
                if (kvp.Key == range)
                {
                    containsRange = true;
                    break;
                }
            }

            if (!containsRange)
            {
                Dictionary<string, object> temp = new Dictionary<string, object>();

                foreach (KeyValuePair<string, object> kvp in attributes)
                {
                    // Copies into a new dictionary, so later changes to the caller's dictionary do
                    // not reach the stored entry.
                    temp[kvp.Key] = kvp.Value;
                }

                _formatTags[range] = temp;
            }
            else
            {
                Dictionary<string, object> f = _formatTags[range];

                foreach (KeyValuePair<string, object> attrib in attributes)
                {
                    // Keys in the incoming attributes overwrite matching keys; other stored keys
                    // stay as they were.
                    f[attrib.Key] = attrib.Value;
                }
            }
        }

        public virtual void AddAttributeValueRange(string name, object value, NSRange aRange)
        {
            if (_formatTags.ContainsKey(aRange))
            {
                // Sets or replaces one attribute and leaves the range's other attributes in place.
                _formatTags[aRange][name] = value;
            }
            else
            {
                Dictionary<string, object> r = new Dictionary<string, object>();
                r[name] = value;
                _formatTags.Add(aRange, r);
            }
        }
    }
}
