/*
 * Builds the list of document libraries offered to the caller from a web's lists, keeping each
 * one's id, title and list path.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
	class DocumentLibraries : IDocumentLibraries
	{
		System.Collections.Generic.List<IDocumentLibrary> objects = new System.Collections.Generic.List<IDocumentLibrary>();
		public DocumentLibraries(ListCollection lists)
		{
			foreach (Microsoft.SharePoint.Client.List list in lists)
			{
				PathParts pp = PathParts.FromList(list);
				// Application lists, hidden lists, lists that are not document libraries and
				// libraries whose list path contains '/', such as 'a/b', are skipped.
				if (list.IsApplicationList) continue;
				if (list.Hidden) continue;
				if (list.BaseType != BaseType.DocumentLibrary) continue;
				if (pp.ListPath.IndexOf('/') >= 0) continue;
				objects.Add(new DocumentLibrary(list));
			}
		}

		public int Count() { return objects.Count; }
		public IDocumentLibrary Item(int index) { return objects[index]; }
	}



	class DocumentLibrary : IDocumentLibrary
	{
		Guid id;
		string displayName;
		string startingUrl;

		public DocumentLibrary(List spList)
		{
			id = spList.Id;
			displayName = spList.Title;
			startingUrl = PathParts.FromList(spList).ListPath;
		}

		public Guid Id() { return id; }
		public string ExternalName() { return displayName; }
		public string StartingUrl() { return startingUrl; }
	}
}
