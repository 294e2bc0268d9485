/*
 * Holds a nullable float together with a scale used for display. Assigning Value through the
 * property clears the base class's IsNull flag, so constructors given a value start non-null.
 * DisplayValue formats the float with StringHelper or defers to the base class when null, and
 * parses strings back in. CompareTo orders nulls before any number.
 */
using System;
using CutilDotNet.Helper;
using CutilDotNet.Util;

namespace utilUIDotNet.UserControls.Fields
{
    /// <summary>
    /// FieldSingle
    /// </summary>
    public class FieldSingle : Fields.FieldNullable
    {
        #region consts, enums

        #endregion consts, enums

        #region members

        /// <summary>
        /// Meaningful only while IsNull is false; a null field may still hold an earlier number.
        /// </summary>
        private float value;
        /// <summary>
        /// Passed as the last argument to StringHelper.FloatToString; defaults to 2.
        /// </summary>
        private int scale;

        #endregion members

        #region public properties

        /// <summary>
        /// Liefert und setzt den Wert der Klasse
        /// </summary>
        public float Value
        {
            get { return this.value; }
            set
            {
                this.value = value;
                // Clearing the flag here means every assignment, including those from constructors
                // and parsing, marks the field as holding a value.
                this.IsNull = false;
            }
        }

        #endregion public properties

        #region public methods
        /// <summary>
        /// Does not touch IsNull, so the null state is whatever the base class starts with.
        /// </summary>
        public FieldSingle()
        {
            this.scale = 2;
        }

        public FieldSingle(int scale)
        {
            this.scale = scale;
        }

        public FieldSingle(float value)
        {
            this.Value = value;
            this.scale = 2;
        }

        public FieldSingle(float value, int scale)
        {
            this.Value = value;
            this.scale = scale;
        }

        #endregion public methods


        #region public override methods and properties
        /// <summary>
        /// Gibt den FieldSingle als String zurück
        /// </summary>
        public override String DisplayValue
        {
            get
            {
                if (IsNull)
                {
                    return base.DisplayValue;
                }
                else
                {
                    return StringHelper.FloatToString(value, 0, scale);
                }
            }
            set
            {
                float tmpFloat;
                // A string that fails to parse marks the field null but leaves the stored float
                // unchanged.
                if (!StringHelper.StringToFloat(value, out tmpFloat))
                {
                    this.IsNull = true;
                }
                else
                {
                    this.Value = tmpFloat;
                }
            }
        }

        /// <summary>
        /// Vergleicht zwei FieldSingle Objekte
        /// </summary>
        /// <param name="fieldBase">Das zu vergleichende FieldSingle Objekt</param>
        /// <returns>(0) Objekte sind gleich</returns>
        public override int CompareTo(FieldBase fieldBase)
        {
            if (fieldBase is FieldSingle)
            {
                FieldSingle fieldSingle = (FieldSingle)fieldBase;

                // Nulls sort first: null against 3.5 gives -1, two nulls give 0.
                if (IsNull && fieldSingle.IsNull) { return 0; }
                if (IsNull && !fieldSingle.IsNull) { return -1; }
                if (!IsNull && fieldSingle.IsNull) { return 1; }

                // float.CompareTo treats NaN as smaller than every number and equal to NaN.
                return this.Value.CompareTo(fieldSingle.Value);
            }
            else
            {
                // Any other field type is logged and reported as equal instead of throwing.
                InternalTrace.Error("invalid type");
                return 0;
            }
        }
        #endregion public override methods and properties
        #region protected virtual methods and properties

        #endregion protected virtual methods and properties

        #region controls eventhandling

        #endregion controls eventhandling
        #region private methods and properties

        #endregion private methods and properties

    }
}
