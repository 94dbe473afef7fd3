// Stand-in for PowerGui.Text (not served by any registry): objects that stand at places in a text.
namespace PowerGui.Text
{
	public static class RangedObject
	{
		/// <summary>An object and the offset it stands at.</summary>
		public class InnerObject
		{
			public InnerObject(int location, object value)
			{
				Location = location;
				Value = value;
			}

			public int Location { get; private set; }

			public object Value { get; private set; }
		}
	}
}
