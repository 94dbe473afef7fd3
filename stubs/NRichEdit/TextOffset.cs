// Stand-in for NRichEdit (not served by any registry): a place in a text, by offset.
namespace NRichEdit
{
	public struct TextOffset
	{
		public TextOffset(int offset)
		{
			Offset = offset;
		}

		public int Offset { get; private set; }
	}
}
