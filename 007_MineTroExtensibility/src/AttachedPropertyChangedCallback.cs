/*
 * Declares a void callback taking a sender object and AttachedPropertyChangedEventArgs.
 */
#region


#endregion

namespace MineTro.Extensibility {
    public delegate void AttachedPropertyChangedCallback(object sender, AttachedPropertyChangedEventArgs e);
}
