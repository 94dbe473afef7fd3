// Stand-in for Artefact.Animation (not served by any registry): called when a timeout has passed.
namespace Artefact.Animation
{
    public delegate void TimeoutHandler(Timeout timeout);
}
