// Stand-in for SharePoint's client object model, for running the connector here: fields read from
// their schema XML, content types and field links over the in-memory site. Written from how the
// connector calls them; not SharePoint's own code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    public class Field : ClientObject
    {
        internal Field(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        /// <summary>
        /// The typed field class that the field's Type gives.
        /// </summary>
        internal static Field Create(ClientRuntimeContext context, string type, Func<object> state)
        {
            switch (type)
            {
                case "Text": return new FieldText(context, state);
                case "Note": return new FieldMultiLineText(context, state);
                case "Number": return new FieldNumber(context, state);
                case "Currency": return new FieldCurrency(context, state);
                case "DateTime": return new FieldDateTime(context, state);
                case "URL": return new FieldUrl(context, state);
                case "Choice": return new FieldChoice(context, state);
                case "MultiChoice": return new FieldMultiChoice(context, state);
                case "Lookup":
                case "LookupMulti": return new FieldLookup(context, state);
                case "TaxonomyFieldType":
                case "TaxonomyFieldTypeMulti": return new Taxonomy.TaxonomyField(context, state);
                default: return new Field(context, state);
            }
        }

        internal FieldState F { get { return (FieldState)State; } }
        internal double Number(string attribute, double missing)
        {
            return F[attribute] == null ? missing : double.Parse(F[attribute], CultureInfo.InvariantCulture);
        }

        public Guid Id { get { return F.Id; } }
        public string InternalName { get { return F.InternalName; } }
        public string TypeAsString { get { return F["Type"]; } }
        public FieldType FieldTypeKind { get { return F.Kind; } }
        public bool Required { get { return F.Is("Required"); } }
        public bool Hidden { get { return F.Is("Hidden"); } }
        public bool ReadOnlyField { get { return F.Is("ReadOnly"); } }
        public string Scope { get { return F.Scope; } }
        public string SchemaXml { get { return F.Schema.ToString(SaveOptions.DisableFormatting); } }
        public string DefaultValue { get { return (string)F.Schema.Element("Default"); } }
        public string Description { get { return F["Description"]; } }
        public string ValidationFormula { get { return (string)F.Schema.Element("Validation"); } }
        public string ValidationMessage { get { return (string)F.Schema.Element("Validation")?.Attribute("Message"); } }

        public string Title
        {
            get { return F.Title; }
            set { Context.Enqueue(Level.FullControl, () => F["DisplayName"] = value); }
        }

        /// <summary>
        /// Update does nothing in this stub, because the Title setter already queues its change; in
        /// the client object model, changes to a field's properties reach the server only after
        /// Update is called and the query is executed.
        /// </summary>
        public void Update()
        {
        }
    }

    public class FieldText : Field
    {
        internal FieldText(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public int MaxLength { get { return (int)Number("MaxLength", 255); } }
    }

    public class FieldMultiLineText : Field
    {
        internal FieldMultiLineText(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public int NumberOfLines { get { return (int)Number("NumLines", 6); } }
    }

    public class FieldNumber : Field
    {
        internal FieldNumber(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public double MaximumValue { get { return Number("Max", double.MaxValue); } }
        public double MinimumValue { get { return Number("Min", double.MinValue); } }
    }

    public class FieldCurrency : FieldNumber
    {
        internal FieldCurrency(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public int CurrencyLocaleId { get { return (int)Number("LCID", 1033); } }
    }

    public class FieldDateTime : Field
    {
        internal FieldDateTime(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public DateTimeFieldFormatType DisplayFormat { get { return F["Format"] == "DateOnly" ? DateTimeFieldFormatType.DateOnly : DateTimeFieldFormatType.DateTime; } }
    }

    public class FieldUrl : Field
    {
        internal FieldUrl(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public UrlFieldFormatType DisplayFormat { get { return F["Format"] == "Image" ? UrlFieldFormatType.Image : UrlFieldFormatType.Hyperlink; } }
    }

    public class FieldMultiChoice : Field
    {
        internal FieldMultiChoice(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public string[] Choices { get { return F.Schema.Elements("CHOICES").Elements("CHOICE").Select(c => c.Value).ToArray(); } }
    }

    public class FieldChoice : FieldMultiChoice
    {
        internal FieldChoice(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }
    }

    public class FieldLookup : Field
    {
        internal FieldLookup(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public bool AllowMultipleValues { get { return F.Is("Mult") || F["Type"].EndsWith("Multi"); } }
        public string LookupField { get { return F["ShowField"] ?? "Title"; } }
        public string LookupList { get { return F["List"]; } }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        readonly Func<object> owner;

        internal FieldCollection(ClientRuntimeContext context, Func<object> owner, Func<IEnumerable<FieldState>> fields)
            : base(context, owner, () => fields().Select(f => Field.Create(context, f["Type"], () => f)).ToList())
        {
            this.owner = owner;
        }

        /// <summary>
        /// Reads the Field XML into a new field of the web or list, with a new Id and the web's id
        /// as its SourceID.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            // In this stub, addToDefaultView and options are not read. In SharePoint, the first
            // adds the field to the list's default view, and the options choose, among other
            // things, whether the Name attribute becomes the internal name and which content types
            // get the field.
            Func<object> made = Pending(Context, Level.FullControl, () =>
            {
                var list = owner() as ListState;
                WebState web = list?.Web ?? (WebState)owner();
                List<FieldState> fields = list?.Fields ?? web.Fields;
                var field = new FieldState(XElement.Parse(schemaXml), list?.RootUrl ?? web.Url);
                // This stub always sets a new ID, replacing any ID that the schema XML carries,
                // whereas SharePoint keeps the ID that the XML gives.
                field["ID"] = Guid.NewGuid().ToString("B");
                field["SourceID"] = web.Id.ToString("B");
                field["Name"] = field["Name"] ?? field.Title.Replace(" ", "_x0020_");
                field["StaticName"] = field.InternalName;
                if (fields.Any(f => f.InternalName == field.InternalName)) throw ServerErrors.Invalid("A duplicate field name \"" + field.InternalName + "\" was found.");
                if (list != null && field["List"] == "Self") field["List"] = list.Id.ToString("B");
                fields.Add(field);
                return field;
            });
            return Field.Create(Context, (string)XElement.Parse(schemaXml).Attribute("Type"), made);
        }
    }

    public class ContentTypeId
    {
        internal ContentTypeId(string id)
        {
            StringValue = id;
        }

        public string StringValue { get; private set; }

        public override string ToString()
        {
            return StringValue;
        }
    }

    public class ContentTypeCreationInformation
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public ContentType ParentContentType { get; set; }
    }

    public class ContentType : ClientObject
    {
        internal ContentType(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        ContentTypeState C { get { return (ContentTypeState)State; } }
        public ContentTypeId Id { get { return new ContentTypeId(C.Id); } }
        public string Name { get { return C.Name; } }
        public string Scope { get { return C.Scope; } }
        public FieldCollection Fields { get { return new FieldCollection(Context, () => null, () => C.Fields); } }
        public FieldLinkCollection FieldLinks { get { return new FieldLinkCollection(Context, () => C); } }

        public bool Hidden
        {
            get { return C.Hidden; }
            set { Context.Enqueue(Level.FullControl, () => C.Hidden = value); }
        }

        public void Update(bool updateChildren)
        {
            Context.Enqueue(Level.FullControl, () =>
            {
                if (updateChildren) C.UpdateChildren(Site);
                C.RemovedLinks.Clear();
            });
        }
    }

    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        readonly Func<object> owner;
        readonly Func<IEnumerable<ContentTypeState>> contentTypes;

        internal ContentTypeCollection(ClientRuntimeContext context, Func<object> owner, Func<IEnumerable<ContentTypeState>> contentTypes)
            : base(context, owner, () => contentTypes().Select(ct => new ContentType(context, () => ct)).ToList())
        {
            this.owner = owner;
            this.contentTypes = contentTypes;
        }

        public ContentType GetById(string contentTypeId)
        {
            return new ContentType(Context, () => contentTypes().FirstOrDefault(ct => SiteState.Same(ct.Id, contentTypeId)));
        }

        /// <summary>
        /// A new web content type under the parent: the parent's id, "00" and a new GUID.
        /// </summary>
        public ContentType Add(ContentTypeCreationInformation parameters)
        {
            // This stub does not store parameters.Group, unlike SharePoint, which puts the new
            // content type in that group.
            return new ContentType(Context, Pending(Context, Level.FullControl, () =>
            {
                var web = (WebState)owner();
                var parent = (ContentTypeState)parameters.ParentContentType.State;
                if (web.ContentTypes.Any(ct => ct.Name == parameters.Name)) throw ServerErrors.Invalid("A duplicate content type \"" + parameters.Name + "\" was found.");
                var contentType = new ContentTypeState(web, null, parent.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(), parent)
                {
                    Name = parameters.Name
                };
                web.ContentTypes.Add(contentType);
                return contentType;
            }));
        }

        public ContentType AddExistingContentType(ContentType contentType)
        {
            return new ContentType(Context, Pending(Context, Level.FullControl, () => ((ListState)owner()).AddCopy((ContentTypeState)contentType.State)));
        }
    }

    public class FieldLinkCreationInformation
    {
        public Field Field { get; set; }
    }

    public class FieldLink : ClientObject
    {
        internal FieldLink(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        LinkState L { get { return (LinkState)State; } }
        public Guid Id { get { return L.Id; } }
        public string Name { get { return L.Name; } }

        public bool Hidden
        {
            get { return L.Hidden; }
            set { Context.Enqueue(Level.FullControl, () => L.Hidden = value); }
        }

        public bool Required
        {
            get { return L.Required; }
            set { Context.Enqueue(Level.FullControl, () => L.Required = value); }
        }

        public void DeleteObject()
        {
            Context.Enqueue(Level.FullControl, () =>
            {
                L.ContentType.Links.Remove(L);
                L.ContentType.RemovedLinks.Add(L.Id);
            });
        }
    }

    public class FieldLinkCollection : ClientObjectCollection<FieldLink>
    {
        readonly Func<object> contentType;

        internal FieldLinkCollection(ClientRuntimeContext context, Func<object> contentType)
            : base(context, contentType, () => ((ContentTypeState)contentType()).Links.Select(l => new FieldLink(context, () => l)).ToList())
        {
            this.contentType = contentType;
        }

        /// <summary>
        /// Links a web or list field; a list content type brings the field into its list.
        /// </summary>
        public FieldLink Add(FieldLinkCreationInformation parameters)
        {
            return new FieldLink(Context, Pending(Context, Level.FullControl, () => ((ContentTypeState)contentType()).AddLink(parameters.Field.F)));
        }
    }
}
