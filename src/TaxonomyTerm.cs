/*
 * Copies a SharePoint taxonomy term's id, name, path and labels into a plain object. A term built
 * with the parameterless constructor has an empty label array.
 */
using System.Linq;       // Needed for Select
using Microsoft.SharePoint.Client.Taxonomy;

namespace SPConnectorLib
{
    class TaxonomyTerm : ITaxonomyTerm
    {
        string[] labels = new string[] { };

        public TaxonomyTerm()
        { }

        public TaxonomyTerm(Term sp)
        {
            Id = sp.Id.ToString();
            Name = sp.Name;
            Path = sp.PathOfTerm;
            // Each label becomes the string "language:value"; for example, language 1033 with
            // value Red gives "1033:Red".
            labels = sp.Labels.AsEnumerable().Select(l => string.Format("{0}:{1}", l.Language, l.Value)).ToArray<string>();
        }

        #region ITaxonomyTerm members

        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string[] Labels { get { return labels; } }

        #endregion ITaxonomyTerm members
    }
}
