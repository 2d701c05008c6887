using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;


namespace SPConnectorLib
{
    /// <summary>
    /// Base of the hierarchy for the CAML query elements.
    /// The hierarchy is required in order to build nested
    /// XML structure out of managed objects.
    /// </summary>
    abstract class CamlQueryNode
    {
        // Serialize to XML structure of nesting elements corresponding to the query-node
        // hierarchy. Return null for an empty query-node
        internal abstract XElement ToXml();

        /// <summary>
        /// Gives null for a node with nothing to serialize, not an empty string.
        /// </summary>
        public override string ToString()
        {
            return ToXml()?.ToString();
        }

        public string ToString(SaveOptions options)
        {
            return ToXml()?.ToString(options);
        }
    }


    /// <summary>
    /// A leaf node that serializes to the corresponding CAML syntax <FieldRef Name='[name]'/>.
    /// Supports implicit conversion from string (field name) to ease usage of this class.
    /// </summary>
    class CamlQueryFieldRefNode : CamlQueryNode
    {
        string Name = string.Empty;

        internal CamlQueryFieldRefNode(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Lets a field name be written wherever a FieldRef node is expected.
        /// </summary>
        public static implicit operator CamlQueryFieldRefNode(string fieldName)
        {
            return new CamlQueryFieldRefNode(fieldName);
        }

        internal override XElement ToXml()
        {
            // An empty name is useless and will also break the serialization
            if (string.IsNullOrEmpty(Name)) return null;

            return new XElement("FieldRef", new XAttribute("Name", Name));
        }
    }


    /// <summary>
    /// Keyword to categorize the hierarchy
    /// </summary>
    abstract class CamlQueryConditionNode : CamlQueryNode
    {
    }


    /// <summary>
    /// A junction node that serializes to CAML syntax <[op]>[XML of children[0]]...[XML of children[N-1]]</[op]>
    /// where [op] is 'And'.
    /// An empty node would return null upon XML serialization; a single child is serialized without the junction.
    /// </summary>
    class CamlQueryJunctionNode : CamlQueryConditionNode
    {
        /// <summary>
        /// The element name of the junction; only And can create a node, so it is always "And".
        /// </summary>
        string Operation = string.Empty;
        System.Collections.Generic.IEnumerable<CamlQueryConditionNode> Children;   // Interface enumerable to allow guardian clauses for empty arrays and enumerables

        private CamlQueryJunctionNode(string operation, System.Collections.Generic.IEnumerable<CamlQueryConditionNode> children)
        {
            Operation = operation;
            Children = children;
        }

        internal static CamlQueryJunctionNode And(params CamlQueryConditionNode[] children)
        {
            // Guardian clauses for null or empty arrays to eliminate excessive 'if' bodies in the calling code when building a query phrase.
            // Eg. And(X, null, null) is OK and boils down to just X (an 'And' junction with a single child)
            if ((children == null) || children.Length == 0)
            {
                return null;
            }
            else
            {
                return new CamlQueryJunctionNode(nameof(And), children);
            }
        }

        internal override XElement ToXml()
        {
            // Children are serialized and filtered lazily, so Count and First below each serialize
            // them again.
            var childrenValidXml = Children?.
                Select(c => c?.ToXml()).
                Where(x => x != null);      // Ignore null children

            var count = childrenValidXml?.Count() ?? 0;

            switch (count)
            {
                case 0:
                    return null;            // Nothing to serialize
                case 1:
                    return childrenValidXml.First();      // A junction operator redundant for a single node.
                default:
                    return new XElement(Operation, childrenValidXml);
            }
        }
    }


    /// <summary>
    /// A node that serializes to CAML syntax <[op]><FieldRef Name='[field]'/><Value Type='[valueType]'>[value]</Value></[op]>.
    /// </summary>
    class CamlQueryFieldConditionNode : CamlQueryConditionNode
    {
        CamlQueryFieldRefNode Field;
        string Operation = string.Empty;
        string ValueType = string.Empty;
        string Value = string.Empty;

        private CamlQueryFieldConditionNode(string operation, CamlQueryFieldRefNode field, string valueType, string value)
        {
            Operation = operation;
            Field = field;
            ValueType = valueType;
            Value = value;
        }

        /// <summary>
        /// Builds a condition on FSObjType, which is 0 for a file and 1 for a folder; All gives no
        /// condition.
        /// </summary>
        internal static CamlQueryFieldConditionNode FSObjTypeEq(FSObjectType type)
        {
            // FSObjType filtering - can only represent File/Folder matching.
            // "All" type is not zero and is never used as a filter so handle it specially
            if (type == FSObjectType.All)
                return null;
            else
                return new CamlQueryFieldConditionNode("Eq", "FSObjType", "Integer", ((type == FSObjectType.File) ? 0 : 1).ToString());
        }

        internal static CamlQueryFieldConditionNode FileRefEq(string value)
        {
            // An empty path gives no condition, so the where clause that wraps it drops out.
            if (string.IsNullOrEmpty(value))
                return null;
            else
                return new CamlQueryFieldConditionNode("Eq", "FileRef", "Url", value);
        }

        internal static CamlQueryFieldConditionNode FileRefBeginsWith(string prefix)
        {
            // An empty prefix gives no condition, so no prefix filtering takes place.
            if (string.IsNullOrEmpty(prefix))
                return null;
            else
                return new CamlQueryFieldConditionNode("BeginsWith", "FileRef", "Url", prefix);
        }

        internal override XElement ToXml()
        {
            var fieldXml = Field?.ToXml();

            if (fieldXml == null)
                return null;

            // nameof(Type) here is the string "Type", used as the CAML attribute name.
            var valueXml = new XElement(nameof(Value), new XAttribute(nameof(Type), ValueType), Value);

            return new XElement(Operation, fieldXml, valueXml);
        }
    }
    

    /// <summary>
    /// A leaf node that serializes to CAML syntax <OrderBy [attributes]><FieldRef [attributes]/></OrderBy>.
    /// This node can be also used independently from within a <View> node.
    /// </summary>
    class CamlQueryOrderByNode : CamlQueryNode
    {
        // Attributes whose property is null are left out of the XML.
        internal CamlQueryFieldRefNode Field;
        internal bool? Ascending;
        internal bool? Override;
        internal bool? UseIndex;            

        public static implicit operator CamlQueryOrderByNode(string fieldName)
        {
            return new CamlQueryOrderByNode() { Field = fieldName };
        }

        internal override XElement ToXml()
        {
            var fieldXml = Field?.ToXml();

            if (fieldXml == null)
                return null;

            // CAML expects TRUE or FALSE, so the .NET "True" or "False" is upper cased. Ascending
            // belongs on the FieldRef, the other two on OrderBy.
            if (Ascending != null) fieldXml.SetAttributeValue(nameof(Ascending), Ascending.Value.ToString().ToUpper());

            var xml = new XElement("OrderBy", fieldXml);

            if (Override != null) xml.SetAttributeValue(nameof(Override), Override.Value.ToString().ToUpper());
            // The property name differs from the CAML attribute, so the name is written out.
            if (UseIndex != null) xml.SetAttributeValue("UseIndexForOrderBy", UseIndex.Value.ToString().ToUpper());

            return xml;
        }
    }


    /// <summary>
    /// A node that synthesizes XML subtrees by means of calling an underlying condition node
    /// then presenting the output within <Where>...</Where> tag pair.
    /// </summary>
    class CamlQueryWhereNode : CamlQueryNode
    {
        CamlQueryConditionNode Condition;

        public CamlQueryWhereNode(CamlQueryConditionNode condition)
        {
            Condition = condition;
        }

        internal override XElement ToXml()
        {
            var conditionXml = Condition?.ToXml();

            if (conditionXml == null)
                return null;
            else
                return new XElement("Where", conditionXml);
        }
    }


    /// <summary>
    /// A node that serializes to CAML syntax <ViewFields><FieldRef [field 1]/>...<FieldRef [field N]/></ViewFields>.
    /// Supports implicit conversion from a string array of field names to simplify the client calls.
    /// </summary>
    class CamlQueryViewFieldsNode : CamlQueryNode
    {
        System.Collections.Generic.IEnumerable<CamlQueryFieldRefNode> Fields;       // Interface enumerable to allow guardian clauses for empty array
        internal CamlQueryViewFieldsNode(string[] fields)
        {
            // A null array leaves Fields null, and ToXml then gives no ViewFields so all fields
            // are returned.
            Fields = fields?.Select(f => new CamlQueryFieldRefNode(f));
        }

        public static implicit operator CamlQueryViewFieldsNode(string[] fields)
        {
            return new CamlQueryViewFieldsNode(fields);
        }


        internal override XElement ToXml()
        {
            var fieldsXml = Fields?.
                Select(f => f?.ToXml()).
                Where(x => x != null);

            // When no field name is usable, the element is left out rather than written empty.
            if ((fieldsXml == null) || (fieldsXml.Count() == 0))
                return null;
            else
                return new XElement("ViewFields", fieldsXml);
        }
    }


    /// <summary>
    /// A leaf node that serializes to CAML syntax <RowLimit Paged='TRUE'>[limit]</RowLimit>.
    /// </summary>
    class CamlQueryRowLimitNode : CamlQueryNode
    {
        int RowLimit;

        internal CamlQueryRowLimitNode(int rowLimit)
        {
            RowLimit = rowLimit;
        }

        public static implicit operator CamlQueryRowLimitNode(int rowLimit)
        {
            return new CamlQueryRowLimitNode(rowLimit);
        }

        internal override XElement ToXml()
        {
            // Must be non-zero to be serializable.
            if (RowLimit == 0) return null;

            var xml = new XElement(nameof(RowLimit), RowLimit);

            // Paged results let the caller read the rows in batches with a position token.
            xml.SetAttributeValue("Paged", "TRUE");

            return xml;
        }
    }


    /// <summary>
    /// A node to assemble a CAML query view node out of subnodes for separate elements (fields view, where clause, order, row limit).
    /// </summary>
    class CamlQueryView: CamlQueryNode
    {
        internal CamlQueryViewFieldsNode ViewFields;            // All fields if null
        internal CamlQueryWhereNode Where;                      // The entire list if null
        internal CamlQueryOrderByNode OrderBy;                  // Unordered if null
        internal CamlQueryRowLimitNode RowLimit;                // Unlimited results if null
        internal ViewScope Scope;                               // Immediate children if not specified

        internal override XElement ToXml()
        {
            // Where and OrderBy both go inside Query; when both are absent, Query is left out
            // entirely.
            var queryChildrenXml = new XElement[] { Where?.ToXml(), OrderBy?.ToXml() }.
                Where(x => x != null);

            var queryXml = queryChildrenXml.Any() ? new XElement("Query", queryChildrenXml) : null;

            var viewChildrenXml = new XElement[] { ViewFields?.ToXml(), queryXml, RowLimit?.ToXml() }.
                Where(x => x != null);

            // View is always written, even empty, so the result of this node is never null.
            var viewXml = new XElement(nameof(View), viewChildrenXml);

            // The default scope is not written, so the server uses its own default of immediate
            // children.
            if (Scope != default(ViewScope))
            {
                viewXml.SetAttributeValue(nameof(Scope), Scope.ToString());
            }

            return viewXml;
        }


        /// <summary>
        /// Finds the one item with the given path; an empty path gives no filter, so the first item
        /// of the list comes back instead.
        /// </summary>
        internal static CamlQueryView SingleItem(string serverRelativePath )
        {
            return new CamlQueryView()
            {
                Where = new CamlQueryWhereNode(CamlQueryFieldConditionNode.FileRefEq(serverRelativePath)),
                RowLimit = 1,
            };
        }

        /// <summary>
        /// Every item at every depth, ordered by ID ascending through the index, with Override
        /// replacing the list's own ordering; suited to paging through large lists.
        /// </summary>
        internal static CamlQueryView RecursiveAllOrderedByID(string[] viewFields, int rowLimit)
        {
            return new CamlQueryView()
            {
                ViewFields = viewFields,
                OrderBy = new CamlQueryOrderByNode() { Field = "ID", Ascending = true, Override = true, UseIndex = true},
                RowLimit = rowLimit,
                Scope = ViewScope.RecursiveAll
            };
        }

        /// <summary>
        /// Items of one type under a path prefix, sorted by FileRef. The object type condition is
        /// added only when the scope cannot already ensure it.
        /// </summary>
        internal static CamlQueryView FilteredAndOrderedByFileRef(FSObjectType objType, string serverRelativeNamePrefix, bool recursive, string[] viewFields)
        {
            var scope = GetViewScope(objType, recursive);
            return new CamlQueryView()
            {
                ViewFields = viewFields,
                Where = new CamlQueryWhereNode(CamlQueryJunctionNode.And(GetObjTypeCondition(objType, scope), CamlQueryFieldConditionNode.FileRefBeginsWith(serverRelativeNamePrefix))),
                OrderBy = "FileRef",
                Scope = scope
            };
        }

        /// <summary>
        /// Applies the object type, folder and prefix filter and the FileRef ordering on the client side.
        /// </summary>
        internal static System.Collections.Generic.List<ListItem> ApplyFilterAndOrderManually(System.Collections.Generic.IEnumerable<ListItem> items, FSObjectType objType, bool recursive, string folderServerRelativeUrl, string serverRelativeNamePrefix)
        {
            // Stands in for the server query on servers that cannot run it: same filter, then the
            // FileRef sort on the client.
            var manualResults = items.Where(item => DoesListItemMatchFilter(item, objType, recursive, folderServerRelativeUrl, serverRelativeNamePrefix)).ToList();
            // Case-insensitive compare so the order follows the server's FileRef ordering
            // regardless of letter case.
            manualResults.Sort(ListItemFileRefNoCaseCmp);
            return manualResults;
        }


        /// <summary>
        /// Private helper for manual sorting
        /// </summary>
        private static int ListItemFileRefNoCaseCmp(ListItem x, ListItem y)
        {
            return string.Compare(x.GetFileRefExt(), y.GetFileRefExt(), true);
        }


        /// <summary>
        /// Private helper for manual sorting predicate.
        /// </summary>
        private static bool DoesListItemMatchFilter(ListItem item, FSObjectType objType, bool recursive, string folderServerRelativeUrl, string serverRelativeNamePrefix)
        {
            // All matches every item; any other type must match the item's own type.
            if ((objType != FSObjectType.All) && !item.HasFSObjType(objType))
            {
                return false;
            }

            // An empty folder puts no limit on location; otherwise recursive means any depth below
            // it, else direct children only.
            if (!string.IsNullOrEmpty(folderServerRelativeUrl))
            {
                var isMatch = 
                    recursive ? item.IsDescendantOf(folderServerRelativeUrl) : item.IsDirectChildOf(folderServerRelativeUrl);
                if (!isMatch) return false;
            }

            if (!string.IsNullOrEmpty(serverRelativeNamePrefix) && !item.FileRefHasPrefix(serverRelativeNamePrefix))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Private helper for converting the object type and recursion mode into a view scope.
        /// Files only are served by the file-only scopes, anything else by the scopes that include folders.
        /// </summary>
        private static ViewScope GetViewScope(FSObjectType objType, bool recursive)
        {
            // Files map to the file-only scopes; folders and All need the scopes that also return
            // folders.
            if (recursive)
            {
                return (objType == FSObjectType.File) ? ViewScope.Recursive : ViewScope.RecursiveAll;
            }
            else
            {
                return (objType == FSObjectType.File) ? ViewScope.FilesOnly : ViewScope.DefaultValue;
            }
        }


        /// <summary>
        /// Private helper telling whether a view scope returns files only.
        /// </summary>
        private static bool IsFileOnlyScope(ViewScope scope)
        {
            return (scope == ViewScope.FilesOnly) || (scope == ViewScope.Recursive);
        }


        /// <summary>
        /// Private helper for mode-based condition matching.
        /// </summary>
        private static CamlQueryConditionNode GetObjTypeCondition(FSObjectType objType, ViewScope scope)
        {
            // A file-only scope already keeps out folders, so no extra condition is needed.
            if ((objType == FSObjectType.File) && IsFileOnlyScope(scope))
                return null;

            // A scope that returns both kinds needs no filter for All; a folder request still
            // filters on type.
            if ((objType == FSObjectType.All) && !IsFileOnlyScope(scope))
                return null;
            
            return CamlQueryFieldConditionNode.FSObjTypeEq(objType);
        }
    }
}
