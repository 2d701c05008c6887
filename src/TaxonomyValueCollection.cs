/*
 * Keeps taxonomy values in a private list, built empty, by wrapping SharePoint TaxonomyFieldValue
 * items, or by copying existing ITaxonomyValue items, and offers count, indexed read, add, clear,
 * remove and non-generic enumeration over that list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SPConnectorLib {
    internal class TaxonomyValueCollection : ITaxonomyValueCollection {
        private List<ITaxonomyValue> items = new List<ITaxonomyValue>();
        public TaxonomyValueCollection() {
        }
        public TaxonomyValueCollection(IEnumerable<TaxonomyFieldValue> sp) {
            // Each SharePoint value is wrapped in a new TaxonomyValue, and ToList enumerates the
            // source once, so later changes to it are not seen.
            items = sp.Select(t => new TaxonomyValue(t)).ToList<ITaxonomyValue>();
        }
        public TaxonomyValueCollection(IEnumerable<ITaxonomyValue> _items) {
            // ToList copies into a new list, so adding or removing here leaves the caller's
            // sequence unchanged.
            items = _items.ToList();
        }
        public int Count { get => items.Count; }

        public ITaxonomyValue Item(int index) {
            return items[index];
        }

        public void Add(ITaxonomyValue item) {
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
