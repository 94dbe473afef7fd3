using System;

namespace MineTro.Presenter
{
    /// <summary>
    /// A kind of layer animation that an animation combo can start, shown by its name.
    /// </summary>
    public class AnimationItem
    {
        private readonly Type type;

        public AnimationItem(Type type)
        {
            this.type = type;
        }

        public ILayerAnimation CreateAnimation()
        {
            return (ILayerAnimation)Activator.CreateInstance(type, true);
        }

        public override string ToString()
        {
            return type.Name;
        }
    }
}
