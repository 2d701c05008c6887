using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SPConnectorLib
{
  /// <summary>
  /// Reads term sets and encodes taxonomy values as LookupColumnTools encodes lookups, with the
  /// term GUID in the id's place and the label in the value's: "guid:label,guid:label".
  /// </summary>
  static class TaxonomyTools
  {
    /// <summary>
    /// The term set with all its terms at every level, in one round trip.
    /// </summary>
    internal static ITaxonomyTermSet GetTermSetByIdRecursive(ClientContext spContext, Guid termSetId)
    {
      TermStore termStore = TaxonomySession.GetTaxonomySession(spContext).GetDefaultSiteCollectionTermStore();
      TermSet termSet = termStore.GetTermSet(termSetId);
      TermCollection terms = termSet.GetAllTerms();
      spContext.Load(termSet, set => set.Id, set => set.Name);
      spContext.Load(terms, all => all.Include(term => term.Id, term => term.Name, term => term.PathOfTerm, term => term.Labels));
      spContext.ExecuteQuery();
      return new TaxonomyTermSet(termSet, terms);
    }

    private static string EncodeValue(ITaxonomyValue value)
    {
      if (value == null) return string.Empty;
      return value.TermGuid + LookupColumnTools.IdValueSeparator + LookupColumnTools.Escaper.Escape(value.Label);
    }

    private static ITaxonomyValue DecodeValue(string value)
    {
      if (string.IsNullOrWhiteSpace(value)) return null;
      return new TaxonomyValue() { TermGuid = value.Left(LookupColumnTools.IdValueSeparator), Label = LookupColumnTools.Escaper.Unescape(value.WithoutLeft(LookupColumnTools.IdValueSeparator)) };
    }

    internal static string EncodeValues(ITaxonomyValueCollection values)
    {
      if (values == null) return string.Empty;
      return values.Cast<ITaxonomyValue>().Select(EncodeValue).StringJoin(LookupColumnTools.ArraySeparator);
    }

    internal static ITaxonomyValueCollection DecodeValues(string value)
    {
      if (string.IsNullOrEmpty(value)) return new TaxonomyValueCollection();
      IEnumerable<ITaxonomyValue> strCollection = value.Split(new char[] { LookupColumnTools.ArraySeparator }, StringSplitOptions.RemoveEmptyEntries).Select(DecodeValue);
      return new TaxonomyValueCollection(strCollection);
    }
  }
}
