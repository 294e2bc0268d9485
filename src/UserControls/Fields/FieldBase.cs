namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// A value that an editor shows and writes back as text.
    /// </summary>
    public abstract class FieldBase
    {
        /// <summary>
        /// The value as text; setting it parses the text into the value.
        /// </summary>
        public abstract string DisplayValue { get; set; }

        /// <summary>
        /// Orders two fields of the same type: below 0, 0 or above 0.
        /// </summary>
        public abstract int CompareTo(FieldBase fieldBase);
    }
}
