/*
 * Describes one Type 1 dictionary entry: its key, where it is stored, its value type, and
 * delegates that store a parsed value or, for callback entries, do the parsing. One constructor
 * builds scalar fields. Another builds array fields, which also carry a maximum count and a
 * separate count setter. The copy constructor copies every member. SetValue passes the field's own
 * index on to the setter.
 */
using System;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class T1_Field
    {
        public string ident;
        public T1_FieldLocation location;
        public T1_FieldType type;
        public T1_Field_ParseFunc reader;
        public T1_Field_SetValueFunc setter;
        /// <summary>
        /// Neither the scalar nor the array constructor sets this, so it stays 0 unless assigned
        /// later. SetValue hands it to the setter.
        /// </summary>
        public int index;
        public uint array_max;
        public T1_Field_SetValueFunc arrayCountSetter;
        public T1_FIELD_DICT dict;
        public T1_Field(string _ident, T1_FieldLocation _location, T1_FieldType _type, T1_Field_SetValueFunc _setter, T1_FIELD_DICT _dict)
        {
            ident = _ident;
            location = _location;
            type = _type;
            setter = _setter;
            dict = _dict;
        }
        public T1_Field(string _ident, T1_FieldLocation _location, T1_FieldType _type, T1_Field_SetValueFunc _setter, uint _array_max, T1_Field_SetValueFunc _arrayCountSetter, T1_FIELD_DICT _dict)
        {
            ident = _ident;
            location = _location;
            type = _type;
            setter = _setter;
            array_max = _array_max;
            arrayCountSetter = _arrayCountSetter;
            dict = _dict;
        }
        public T1_Field(T1_Field field)
        {
            ident = field.ident;
            location = field.location;
            type = field.type;
            reader = field.reader;
            setter = field.setter;
            index = field.index;
            array_max = field.array_max;
            arrayCountSetter = field.arrayCountSetter;
            dict = field.dict;
        }

        public static T1_Field CreateCallback(String ident, T1_FieldLocation location, T1_Field_ParseFunc reader, T1_FIELD_DICT dict)
        {
            // Callback fields get a null setter. They work through reader rather than through
            // SetValue.
            T1_Field field = new T1_Field(ident, location, T1_FieldType.T1_FIELD_TYPE_CALLBACK, null, dict);
            field.reader = reader;
            return field;
        }

        public static void ParseBBox(object obj, int index, object val)
        {
            // The index is ignored. val's contents are copied into the existing box through Assign
            // rather than by replacing the reference, so obj must already be a FT_BBox instance.
            FT_BBox bbox = (FT_BBox)obj;
            bbox.Assign((FT_BBox)val);
        }

        public void SetValue(object obj, object val)
        {
            setter(obj, index, val);
        }
    }
}
