// Stand-in for Artefact.Animation (not served by any registry): how an animation type registered
// under a name reads its start value and applies the eased share of the way to its end.
using System;

namespace Artefact.Animation
{
    public class GetterSetter
    {
        public Func<object, GetterSetterData, object> Getter { get; set; }

        public Action<object, GetterSetterData, double> Setter { get; set; }
    }
}
