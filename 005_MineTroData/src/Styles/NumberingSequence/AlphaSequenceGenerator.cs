/*
 * Turns a 1-based number into a letter sequence like spreadsheet columns, where 1 is a, 26 is z,
 * 27 is aa and 28 is ab, returned in upper or lower case as set in the constructor.
 */
using System;

namespace MineTro.Data.Styles.NumberingSequence
{
    public class AlphaSequenceGenerator : ISequenceGenerator
    {
        bool isUpperCase;

        public AlphaSequenceGenerator(bool isUpperCase)
        {
            this.isUpperCase = isUpperCase;
        }

        #region ISequenceGenerator Members

        public string Name {
            get { return isUpperCase ? PayloadLoader.LookupString(5657) : PayloadLoader.LookupString(5640); }
        }

        public string DisplayName {
            get { return isUpperCase ? PayloadLoader.LookupString(5697).Localize() : PayloadLoader.LookupString(5678).Localize(); }
        }

        public string ConvertToSequenceString(int num)
        {
            string seq; 
            // The index is shifted to 0-based so that 1 maps to a; callers are expected to pass 1
            // or more.
            seq = ConvertToSeqString(num - 1);

            return isUpperCase ? seq.ToUpper() : seq.ToLower();
        }

        private string ConvertToSeqString(int a)
        {
            
            int r;
            // Remainder picks the last letter and the quotient the prefix. For example, a = 27
            // gives q = 1 and r = 1, so the last letter is b and the prefix is
            // ConvertToSeqString(0), which is a, giving ab.
            int q = Math.DivRem(a, 26, out r);

            char letter = Convert.ToChar(Convert.ToInt16('a') + r);
            string list = letter.ToString();
            
            if (q > 0)
            {
                // The quotient is reduced by one because the prefix is also 0-based; otherwise 26
                // would become ba instead of aa.
                list = ConvertToSeqString(q - 1) + list;
            }

            return list;
        }


        #endregion
    }
}
