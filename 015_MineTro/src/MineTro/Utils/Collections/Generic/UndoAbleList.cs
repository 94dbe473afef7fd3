namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// An <see cref="NMList{T}"/> whose changes are undone through its owner.
    /// </summary>
    public class UndoAbleList<T> : NMList<T>
    {
        public UndoAbleList(IUndoSource owner)
            : base(owner)
        {
        }
    }
}
