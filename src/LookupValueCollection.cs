/*
 * Keeps lookup values in a private list, built empty, by wrapping SharePoint FieldLookupValue
 * items, or by copying existing ILookupValue items, and offers count, indexed read, add, clear,
 * remove and non-generic enumeration over that list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib {
    internal class LookupValueCollection: ILookupValueCollection {
        private List<ILookupValue> items = new List<ILookupValue>();
        public LookupValueCollection() {
        }
        public LookupValueCollection(IEnumerable<FieldLookupValue> sp) {
            // Each SharePoint value is wrapped in a new LookupValue, and ToList enumerates the
            // sequence once, so later changes to sp are not seen here.
            items = sp.Select(l => new LookupValue(l)).ToList<ILookupValue>();
        }
        public LookupValueCollection(IEnumerable<ILookupValue> _items) {
            items = _items.ToList();
        }
        public int Count { get => items.Count; }

        /// <summary>
        /// Out-of-range indexes throw ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public ILookupValue Item(int index) {
            return items[index];
        }

        public void Add(ILookupValue item) {
            items.Add(item);
        }

        public void Clear() {
            items.Clear();
        }

        public void RemoveAt(int index) {
            items.RemoveAt(index);
        }

        public IEnumerator GetEnumerator() {
            return items.GetEnumerator(); 
        }
    }
}
