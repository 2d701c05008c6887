/*
 * Wraps a SharePoint web collection as a list of subsites. Each subsite keeps only the
 * server-relative URL captured at construction, and the list is exposed by count and zero-based
 * index.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    class Subsite : ISubsite
    {
		private string url;

		public Subsite(string _url)
		{
			url = _url;
		}

		#region ISubSite members

		public string ServerRelativeUrl()
		{
			return url;
		}

		#endregion
	}

    /// <summary>
    /// Hold list of subsites
    /// </summary>
    class Subsites : ISubsites
    {
		private List<ISubsite> objects = new List<ISubsite>();

		public Subsites(WebCollection subsiteList)
		{
            // Each web's URL is read here during construction, so later changes to the web
            // collection are not reflected.
            foreach (Microsoft.SharePoint.Client.Web web in subsiteList)
			{
				objects.Add(new Subsite(web.ServerRelativeUrl));
			}
		}

		#region ISubSites members

		public int Count()
		{
			return objects.Count;
		}

		public ISubsite Item(int index)
		{
			return objects[index];
		}

		#endregion
	}
}
