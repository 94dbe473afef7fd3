/*
 * Names the attached property whose value has changed.
 */
using System;

namespace MineTro.Extensibility
{
    public class AttachedPropertyChangedEventArgs : EventArgs
    {
        public AttachedPropertyChangedEventArgs(AttachedProperty property)
        {
            this.Property = property;
        }

        public AttachedProperty Property { get; private set; }
    }
}
