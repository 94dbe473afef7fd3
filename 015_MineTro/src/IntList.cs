internal class IntList {
    private int[] items;
    private int count;
    public int Count { get { return count; } }
    public int this[int index]
    {
        get
        {
            return items[index];
        }
    }

    public IntList()
    {
        this.items = new int[16];
    }

    public int Add(int value)
    {
        if (count == items.Length)
        {
            int[] array = new int[count * 2];
            System.Array.Copy(items, 0, array, 0, count);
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
        System.Array.Copy(items, 0, array, 0, count);
        return array;
    }
}
