/*
 * The obfuscator's store of hidden strings, which did not ship. Each lookup answers a stable token
 * made from the string's number only; the hidden text is not decoded.
 */
namespace Artefact
{
    internal static class AcqResources
    {
        internal static string _(string number, string hidden)
        {
            return "#" + number;
        }
    }
}
