using System;
using System.Collections.Generic;
using telrara.Helpers;

namespace telrara.Objects
{
    /// <summary> A dictionary whose Clone() copies the entries (values that are lists or cloneable are copied too). </summary>
    [Serializable]
    public class CloneableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ICloneable
    {
        public CloneableDictionary()
        {
        }

        public CloneableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        protected CloneableDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public object Clone()
        {
            var copy = new CloneableDictionary<TKey, TValue>();
            foreach (var pair in this)
                copy.Add(pair.Key, (TValue)CPropertyHelper.copyValue(pair.Value));
            return copy;
        }
    }
}
