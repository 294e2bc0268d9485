/*
 * Holds a text value that is never null: null given to the constructor or to DisplayValue becomes
 * an empty string.
 */
using System;
using CutilDotNet.Util;

namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// A text field.
    /// </summary>
    public class FieldString : FieldBase
    {
        private string value;

        public FieldString() : this("")
        {
        }

        public FieldString(string value)
        {
            this.value = value ?? "";
        }

        public override string DisplayValue
        {
            get { return this.value; }
            set { this.value = value ?? ""; }
        }

        public override int CompareTo(FieldBase fieldBase)
        {
            // Uses culture-sensitive ordering; a field of another type is reported through
            // InternalTrace and counts as equal.
            if (fieldBase is FieldString fieldString)
                return string.Compare(this.value, fieldString.value, StringComparison.CurrentCulture);
            InternalTrace.Error("invalid type");
            return 0;
        }
    }
}
