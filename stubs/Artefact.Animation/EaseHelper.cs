// Stand-in for Artefact.Animation (not served by any registry): the value a share of the way between two values.
namespace Artefact.Animation
{
    public static class EaseHelper
    {
        public static double EaseValue(double start, double end, double percent)
        {
            return start + (end - start) * percent;
        }
    }
}
