// Stand-in for Artefact.Animation (not served by any registry): the animation types that an ease
// names by a string instead of a dependency property.
using System.Collections.Generic;

namespace Artefact.Animation
{
    public static class AnimationTypes
    {
        private static readonly Dictionary<string, GetterSetter> getterSetters = new Dictionary<string, GetterSetter>();

        public static void RegisterGetterSetter(string name, GetterSetter getterSetter)
        {
            getterSetters[name] = getterSetter;
        }

        internal static GetterSetter GetGetterSetter(string name)
        {
            return getterSetters[name];
        }
    }
}
