// Stand-in for SharePoint's taxonomy client library, for running the connector here: the term
// store of the in-memory site, taxonomy fields and their values. Written from how the connector
// calls them; not SharePoint's own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomySession : ClientObject
    {
        TaxonomySession(ClientRuntimeContext context) : base(context, () => context.SiteState)
        {
        }

        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context)
        {
            return new TaxonomySession(context);
        }

        public TermStore GetDefaultSiteCollectionTermStore()
        {
            return new TermStore(Context);
        }
    }

    public class TermStore : ClientObject
    {
        internal TermStore(ClientRuntimeContext context) : base(context, () => context.SiteState)
        {
        }

        public TermSet GetTermSet(Guid termSetId)
        {
            return new TermSet(Context, () => Site.TermSets.FirstOrDefault(s => s.Id == termSetId));
        }
    }

    public class TermSet : ClientObject
    {
        internal TermSet(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        TermSetState S { get { return (TermSetState)State; } }
        public Guid Id { get { return S.Id; } }
        public string Name { get { return S.Name; } }
        public TermCollection Terms { get { return new TermCollection(Context, () => S, () => S.Terms); } }

        public TermCollection GetAllTerms()
        {
            return new TermCollection(Context, () => S, () => S.AllTerms);
        }
    }

    public class TermCollection : ClientObjectCollection<Term>
    {
        internal TermCollection(ClientRuntimeContext context, Func<object> owner, Func<IEnumerable<TermState>> terms)
            : base(context, owner, () => terms().Select(t => new Term(context, () => t)).ToList())
        {
        }
    }

    public class Term : ClientObject
    {
        internal Term(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        TermState T { get { return (TermState)State; } }
        public Guid Id { get { return T.Id; } }
        public string Name { get { return T.Name; } }
        public string PathOfTerm { get { return T.Path; } }

        public LabelCollection Labels
        {
            get { return new LabelCollection(Context, () => T, () => T.Labels.Select(l => new Label(Context, l)).ToList()); }
        }
    }

    public class LabelCollection : ClientObjectCollection<Label>
    {
        internal LabelCollection(ClientRuntimeContext context, Func<object> owner, Func<IEnumerable<Label>> labels) : base(context, owner, labels)
        {
        }
    }

    public class Label : ClientObject
    {
        internal Label(ClientRuntimeContext context, KeyValuePair<int, string> label) : base(context, () => label)
        {
            Language = label.Key;
            Value = label.Value;
        }

        public int Language { get; private set; }
        public string Value { get; private set; }
    }

    public class TaxonomyField : FieldLookup
    {
        internal TaxonomyField(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public Guid TermSetId { get { return Guid.Parse(F["TermSetId"]); } }
    }

    public class TaxonomyFieldValue
    {
        public string Label { get; set; }
        public string TermGuid { get; set; }
    }

    public class TaxonomyFieldValueCollection : IEnumerable<TaxonomyFieldValue>
    {
        List<TaxonomyFieldValue> values = new List<TaxonomyFieldValue>();

        public TaxonomyFieldValueCollection(ClientRuntimeContext context, string fieldValue, Field creatingField)
        {
        }

        /// <summary>
        /// Takes "label|guid" pairs separated by ';'.
        /// </summary>
        public void PopulateFromLabelGuidPairs(string text)
        {
            values = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => new TaxonomyFieldValue() { Label = pair.Substring(0, pair.LastIndexOf('|')), TermGuid = pair.Substring(pair.LastIndexOf('|') + 1) })
                .ToList();
        }

        public IEnumerator<TaxonomyFieldValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
