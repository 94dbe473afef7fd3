namespace MineTro.Utils
{
    using System;

    /// <summary>
    /// Description of ValueAndDescription.
    /// </summary>
    [Serializable]
    public class ValueAndDescription
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueAndDescription"/> class.
        /// </summary>
        public ValueAndDescription()
        {
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>The string</returns>
        public override string ToString()
        {
            return this.Description;
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal
        /// to the current System.Object.
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns><c>true</c> if the are equal; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is ValueAndDescription))
            {
                return false;
            }

            if (string.IsNullOrEmpty(this.Value))
            {
                if (string.IsNullOrEmpty(((ValueAndDescription)obj).Value))
                {
                    return true;
                }
            }

            return this.Value == ((ValueAndDescription)obj).Value;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>The hash code for the current ValueAndDescription.</returns>
        public override int GetHashCode()
        {
            if (string.IsNullOrEmpty(this.Value))
            {
                return 0;
            }

            return this.Value.GetHashCode();
        }
    }
}
