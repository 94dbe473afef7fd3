using System;

namespace MineTro.Utils
{
    /// <summary>
    /// Names the product version of the program's entry assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MineTroProductVersionIdAttribute : Attribute
    {
        public MineTroProductVersionIdAttribute(string productId)
        {
            ProductId = productId;
        }

        public string ProductId { get; private set; }
    }
}
