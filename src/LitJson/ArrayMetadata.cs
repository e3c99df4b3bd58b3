using System;


namespace LitJson
{
    /// <summary>
    /// Describes a type read as a JSON array. IsArray and IsList are separate flags, and both are
    /// false by default.
    /// </summary>
    internal struct ArrayMetadata
    {
        private Type element_type;
        private bool is_array;
        private bool is_list;

        public Type ElementType
        {
            get {
                // As with objects, no element type means items become JsonData.
                if (element_type == null)
                    return typeof(JsonData);

                return element_type;
            }

            set { element_type = value; }
        }

        public bool IsArray
        {
            get { return is_array; }
            set { is_array = value; }
        }

        public bool IsList
        {
            get { return is_list; }
            set { is_list = value; }
        }
    }
}
