/*
 * Implementations turn an integer into its text in one named numbering sequence.
 */
namespace MineTro.Data.Styles.NumberingSequence
{
    public interface ISequenceGenerator
    {
        string Name { get; }
        string DisplayName { get; }
        string ConvertToSequenceString(int num);		
    }
}
