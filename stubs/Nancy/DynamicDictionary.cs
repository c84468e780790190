// Stands in for Nancy's DynamicDictionary: a case-insensitive bag of named values that can be read
// and written as members (route parameters, view bag).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace Nancy
{
    public class DynamicDictionary : DynamicObject, IDictionary<string, object>
    {
        private readonly IDictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static DynamicDictionary Create(IDictionary<string, object> values)
        {
            var dictionary = new DynamicDictionary();
            if (values != null)
            {
                foreach (var pair in values)
                {
                    dictionary[pair.Key] = pair.Value;
                }
            }

            return dictionary;
        }

        /// <summary>
        /// A missing name reads as null here and in the indexer; Nancy gives an empty
        /// DynamicDictionaryValue instead, whose HasValue is false.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            _values.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _values[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => _values.Keys;

        public object this[string key]
        {
            get { object value; return _values.TryGetValue(key, out value) ? value : null; }
            set { _values[key] = value; }
        }

        public ICollection<string> Keys => _values.Keys;

        public ICollection<object> Values => _values.Values;

        public int Count => _values.Count;

        public bool IsReadOnly => false;

        public void Add(string key, object value) => _values[key] = value;

        public void Add(KeyValuePair<string, object> item) => _values[item.Key] = item.Value;

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public bool Contains(KeyValuePair<string, object> item) => _values.Contains(item);

        public bool Remove(string key) => _values.Remove(key);

        public bool Remove(KeyValuePair<string, object> item) => _values.Remove(item);

        public bool TryGetValue(string key, out object value) => _values.TryGetValue(key, out value);

        public void Clear() => _values.Clear();

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => _values.CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
