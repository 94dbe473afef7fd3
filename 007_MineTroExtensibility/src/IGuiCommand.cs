/*
 * Defines a command source with factories for its header and image, nested child commands with a
 * change event, a group label, and removal of itself.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace MineTro.Extensibility {
    public interface IGuiCommand : INMCommandSource {
        Func<object> CreateHeader { get; set; }
        Func<object> CreateImage { get; set; }
        IList<IGuiCommand> Children { get; }
        string Group { get; set; }
        event EventHandler ChildrenChanged;
        void Remove();
    }
}
