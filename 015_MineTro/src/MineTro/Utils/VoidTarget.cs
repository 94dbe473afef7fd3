namespace MineTro.Utils
{
    /// <summary>
    /// A method without parameters or result, handed to a dispatcher or a control to run.
    /// </summary>
    public delegate void VoidTarget();
}
