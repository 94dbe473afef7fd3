/*
 * Holds the choices for a text export: a set of TX_INCL flags saying which parts to write, and
 * whether the output is plain text. The constructors chain down to the two-argument one, so the
 * parameterless form includes branch text only and is not plain. Each Include property tests one
 * flag bit, so several parts can be on together, and Indent writes one indent level into a
 * Document.
 */
using PowerGui.Text;
using GNUstep.Foundation;

namespace MineTro.Data
{
    public class TextExportOption
    {
        private TX_INCL _textOptions;
        private bool _plainText;

        public TextExportOption() : this(TX_INCL.BR_TEXT)
        { }
        public TextExportOption(TX_INCL incl) : this(incl, false)
        { }
        public TextExportOption(TX_INCL incl, bool plainText)
        {
            _textOptions = incl;
            _plainText = plainText;
        }

        public TX_INCL TX_INCL
        { get { return _textOptions; } set { _textOptions = value; } }

        public bool PlainText
        { get { return _plainText; } set { _plainText = value; } }

        public int NumberOfSpaceIndent
        {
            get { return 4; }
        }
        public bool TabIndent
        {
            get { return false; }
        }
        /// <summary>
        /// Each call appends one level. TabIndent is always false, so every level is four spaces: a
        /// node three deep gets twelve spaces after three calls.
        /// </summary>
        public void Indent(PowerGui.Text.Document doc)
        {
            if ( TabIndent )
                doc.Append("\t");
            else
                doc.Append(new string(' ', NumberOfSpaceIndent));
        }

        public bool IncludeLongText
        {
            get { return (TX_INCL & TX_INCL.LONG_TEXT) != 0; }
        }
        public bool IncludeAttachedText
        {
            get { return (TX_INCL & TX_INCL.ATTACHED_GR_TEXT) != 0; }
        }
        public bool IncludeSWScript
        {
            get { return (TX_INCL & TX_INCL.SW_SCRIPT) != 0; }
        }
        public bool IncludeHiddenBranches
        {
            get { return (TX_INCL & TX_INCL.HIDDEN) != 0; }
        }
        public bool IncludeBranchText
        {
            get { return (TX_INCL & TX_INCL.BR_TEXT) != 0; }
        }
    }
}
