using System;

namespace MineTro.Utils
{
    /// <summary>
    /// Marks a member that is reached by its name (from XAML, bindings or reflection) and so must keep it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
    }
}
