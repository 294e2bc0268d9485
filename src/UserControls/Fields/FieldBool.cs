using CutilDotNet.Util;

namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// A yes/no field. As text it is "True" or "False"; other text leaves the value as it is.
    /// </summary>
    public class FieldBool : FieldBase
    {
        public bool Value { get; set; }

        public FieldBool()
        {
        }

        public FieldBool(bool value)
        {
            Value = value;
        }

        public override string DisplayValue
        {
            get { return Value.ToString(); }
            set
            {
                if (bool.TryParse(value, out bool parsed))
                    Value = parsed;
            }
        }

        public override int CompareTo(FieldBase fieldBase)
        {
            if (fieldBase is FieldBool fieldBool)
                return Value.CompareTo(fieldBool.Value);
            InternalTrace.Error("invalid type");
            return 0;
        }
    }
}
