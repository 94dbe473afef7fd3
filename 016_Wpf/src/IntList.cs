/*
 * Growable list of ints backed by an array that starts at 16 slots and doubles whenever it is
 * full.
 */
using System;

internal class IntList
{
	private int[] items;

	private int count;
	public int Count
	{
		get
		{
			return count;
		}
	}

	public int this[int index]
	{
		get
		{
			return items[index];
		}
	}
	public IntList()
	{
		items = new int[16];
	}

	/// <summary>
	/// Returns the index the value was stored at; when full, the old contents are first copied into
	/// an array twice the size.
	/// </summary>
	public int Add(int value)
	{
		int[] array;
		if (count == items.Length)
		{
			array = new int[count * 2];
			System.Array.Copy((System.Array)items, 0, (System.Array)array, 0, count);
			items = array;
		}
		items[count] = value;
		int result;
		count = (result = count) + 1;
		return result;
	}

	public int[] ToArray()
	{
		int[] array = new int[count];
		System.Array.Copy((System.Array)items, 0, (System.Array)array, 0, count);
		return array;
	}
}
