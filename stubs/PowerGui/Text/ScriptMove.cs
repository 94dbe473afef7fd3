// Stand-in for PowerGui.Text (not served by any registry): the step by which the caret moves.
namespace PowerGui.Text
{
	public enum ScriptMove
	{
		Character,
		Word,
		Line
	}
}
