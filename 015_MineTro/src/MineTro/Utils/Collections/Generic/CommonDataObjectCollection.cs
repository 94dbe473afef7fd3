namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// The list of the data objects that an owner holds, such as the branches or graphics of a branch.
    /// </summary>
    public class CommonDataObjectCollection<T> : UndoAbleList<T>
    {
        public CommonDataObjectCollection(IUndoSource owner)
            : base(owner)
        {
        }
    }
}
