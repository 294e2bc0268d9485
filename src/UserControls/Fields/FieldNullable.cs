namespace utilUIDotNet.UserControls.Fields
{
    /// <summary>
    /// A field that may have no value; without one it shows an empty text. A new field has none.
    /// </summary>
    public abstract class FieldNullable : FieldBase
    {
        public bool IsNull { get; set; } = true;

        public override string DisplayValue
        {
            get { return ""; }
            set { IsNull = true; }
        }
    }
}
