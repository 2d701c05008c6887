/*
 * Wraps SharePoint taxonomy Term objects in TaxonomyTerm adapters kept in a list that callers can
 * count, index, add to, clear, trim and enumerate.
 */
using Microsoft.SharePoint.Client.Taxonomy;
using System.Collections.Generic;
using System.Linq;


namespace SPConnectorLib
{
internal class TaxonomyTermCollection : ITaxonomyTermCollection, System.Collections.IEnumerable {

    
    private List<ITaxonomyTerm> items = new List<ITaxonomyTerm>();

    public TaxonomyTermCollection() { }
    /// <summary>
    /// Converts every Term up front; ToList takes a snapshot, so later changes to the source
    /// sequence do not show here.
    /// </summary>
    public TaxonomyTermCollection(IEnumerable<Term> sp) {
        items = sp.Select<Term, ITaxonomyTerm>(t => {
            return new TaxonomyTerm(t);
        }).ToList();
    }

    public int Count {
        get {
            return items.Count;
        }
    }

    
    /// <summary>
    /// An index below zero or not below Count throws ArgumentOutOfRangeException.
    /// </summary>
    public ITaxonomyTerm Item(int index) {
        return items[index];
    }

    public void Add(ITaxonomyTerm item) {
        items.Add(item);
    }

    public void Clear() {
        items.Clear();
    }

    public void RemoveAt(int index) {
        items.RemoveAt(index);
    }

    /// <summary>
    /// Adding, clearing or removing while enumerating makes this enumerator throw on its next move.
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator() {
        return items.GetEnumerator();
    }

}

}
