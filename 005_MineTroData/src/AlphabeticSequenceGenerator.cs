/*
 * Turns a 1-based count into a letter label in the case chosen at construction: 1 to 26 give one
 * letter, and larger counts repeat the final letter.
 */
using System;
using MineTro;
using MineTro.Data;
using MineTro.Data.Styles.NumberingSequence;
using MineTro.Utils;

class AlphabeticSequenceGenerator : ISequenceGenerator
{
    static string[] alphabet = new string[26] { "a", "b", "c", "d", "e",
        "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r",
        "s", "t", "u", "v", "w", "x", "y", "z" };

    private bool isLowercase;
    public AlphabeticSequenceGenerator(bool lowercase)
    {
        isLowercase = lowercase;
    }

    public string Name
    {
        get { return isLowercase ? "LowercaseAlphabetNumbering" : "UppercaseAlphabetNumbering"; }
    }

    public string DisplayName
    {
        get { return isLowercase ? StringResources.AlphabeticalNumbering.Localize() : StringResources.UppercaseAlphabeticalNumbering.Localize(); }
    }

    /// <summary>
    /// The label is built first and then converted as a whole, so the uppercase "A" prefixes come
    /// out in the same case as the final letter.
    /// </summary>
    public string ConvertToSequenceString(int num)
    {
        string ans = BuildSequence(num);
        if (isLowercase)
            return ans.ToLower();
        return ans.ToUpper();
    }

    /// <summary>
    /// Each pass strips 26 and prepends one letter, e.g. 53 gives "A" + "A" + "a", which becomes
    /// "aaa". num must be at least 1, since 0 or less indexes outside the array.
    /// </summary>
    private string BuildSequence(int num)
    {
        if (num > alphabet.Length)
            return "A" + BuildSequence(num - alphabet.Length);
        return alphabet[num - 1];
    }
}
