/*
 * Copies a SharePoint term set's id and name and wraps its terms in a TaxonomyTermCollection. A
 * term set built with the parameterless constructor starts with an empty collection.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SPConnectorLib
{
    class TaxonomyTermSet : ITaxonomyTermSet
    {
        TaxonomyTermCollection terms = new TaxonomyTermCollection();

        public TaxonomyTermSet()
        { }

        public TaxonomyTermSet(TermSet sp, IEnumerable<Term> customTerms = null)
        {
            Id = sp.Id.ToString();
            Name = sp.Name;
            // A non-null customTerms is used instead of the set's own Terms, even when it is
            // empty.
            terms = new TaxonomyTermCollection(customTerms ?? sp.Terms);
        }

        #region ITaxonomyTermSet members

        public string Id { get; set; }
        public string Name { get; set; }

        public ITaxonomyTermCollection Terms { get { return terms; } }
        #endregion ITaxonomyTermSet members
    }
}
