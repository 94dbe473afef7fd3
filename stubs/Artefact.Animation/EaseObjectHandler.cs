// Stand-in for Artefact.Animation (not served by any registry): called when an ease has run to its end.
namespace Artefact.Animation
{
    public delegate void EaseObjectHandler(EaseObject easeObject, double percent);
}
