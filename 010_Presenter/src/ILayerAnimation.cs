using System;
using System.Windows;

/// <summary>
/// An animated layer of the presentation background: its element goes on the color dodge layer or
/// on the plain background, and it can be stopped gently or terminated at once.
/// </summary>
public interface ILayerAnimation
{
    /// <summary>
    /// Occurs when the animation has been stopped and is done playing.
    /// </summary>
    event EventHandler Stopped;

    bool IsColorDodgeLayer { get; }

    UIElement LayerElement { get; }

    /// <summary>
    /// Whether the layer fades in when it starts and out when it stops.
    /// </summary>
    bool UseFadeInOut { get; }

    /// <summary>
    /// Lets the animation run out; Stopped follows when it is done.
    /// </summary>
    void Stop();

    /// <summary>
    /// Ends the animation as soon as it can.
    /// </summary>
    void Terminate();
}
