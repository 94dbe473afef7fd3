// Stand-in for PowerGui.Text (not served by any registry): a stretch of a text, by offsets.
namespace PowerGui.Text
{
	public struct Range
	{
		public Range(int start, int end)
		{
			Start = start;
			End = end;
		}

		public int Start { get; private set; }

		public int End { get; private set; }
	}
}
