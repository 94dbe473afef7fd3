// Stand-in for Artefact.Animation (not served by any registry): the start and end of an ease on a
// registered animation type, handed to its getter and setter.
namespace Artefact.Animation
{
    public class GetterSetterData
    {
        public object ValueStart { get; set; }

        public object ValueEnd { get; set; }
    }
}
