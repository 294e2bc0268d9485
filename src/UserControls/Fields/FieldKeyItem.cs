namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// An entry of a choice list: FieldBase is the text shown, KeyField the value written back.
    /// </summary>
    public class FieldKeyItem
    {
        public FieldKeyItem(FieldBase fieldBase, FieldBase keyField)
        {
            FieldBase = fieldBase;
            KeyField = keyField;
        }

        public FieldBase FieldBase { get; }

        public FieldBase KeyField { get; }
    }
}
