/*
 * Opens and wraps an authenticated SharePoint client context and tracks how heavily it has been
 * used. CreateInstance builds a ConnectorClientContext and sets its credentials and a proxy hook.
 * It then runs one query that loads the web, the current user and the site throttling limit, and
 * turns authentication failures into UnauthorizedAccessException. The context counts its own web
 * requests and, through reflection, the size of the base class's internal object path table.
 * AreContextLimitsExceeded compares both against fixed limits so callers can decide when to
 * replace the container.
 */
using System;
using System.Net;
using System.Security.Authentication;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.SharePoint.Client;


namespace SPConnectorLib
{
    internal class ConnectorClientContext : ClientContext
    {
        private Dictionary<long, ObjectPath> internalObjectPaths;

        internal ConnectorClientContext(string webFullUrl): base(webFullUrl) {
            ExecutingWebRequest += ConnectorClientContext_ExecutingWebRequest;
            // Reads the non-public ObjectPaths property of the base ClientContext. If the property
            // is missing or its value is not a Dictionary<long, ObjectPath>, null is stored and
            // ObjectPathCount reports 0.
            internalObjectPaths = tryGetInternalObjectPaths();
        }

        internal int TotalRequestCount { private set; get; }

        internal int ObjectPathCount { get { return internalObjectPaths?.Count ?? 0; } }

        private void ConnectorClientContext_ExecutingWebRequest(object sender, WebRequestEventArgs e)
        {
            TotalRequestCount++;
        }
        private Dictionary<long, ObjectPath> tryGetInternalObjectPaths() {
            try {
                PropertyInfo getter = this.GetType().GetProperty("ObjectPaths", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
                if (getter != null && getter.GetMethod != null) {
                    return getter.GetMethod.Invoke(this, new object[] { }) as Dictionary<long, ObjectPath>;
                }
            } catch {}
            return null;
        }
    }

    internal class ClientContextContainer
    {
        private ConnectorClientContext spClientContext;
    
        public ClientContextContainer(ConnectorClientContext _spClientContext)
        {
            spClientContext = _spClientContext;
        }

        /// <summary>
        /// The container owns the context, which is disposed only when the container is finalized.
        /// </summary>
        ~ClientContextContainer()
        {
            if (spClientContext != null)
            {
                spClientContext.Dispose();
            }
        }

        internal bool AreContextLimitsExceeded()
        {
            if (spClientContext == null) return false;
            // For example, a context that has issued 100 requests, or whose path table holds
            // 300000 entries, is reported as exhausted. A context without a readable table is
            // judged on its request count alone.
            return spClientContext.TotalRequestCount >= 100 || spClientContext.ObjectPathCount >= 300000;            
        }

        internal ConnectorClientContext Context()
        {
            return spClientContext;
        }

        internal static ClientContextContainer CreateInstance(string serverName, ServerLoginInfo loginInfo, string proxyName, ServerLoginInfo proxyLoginInfo)
        {
            // Adds TLS 1.2 and 1.1 to the process-wide protocol flags and keeps whatever was
            // already enabled.
            System.Net.ServicePointManager.SecurityProtocol |=System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11;
            System.GC.Collect(); // context dispose doesn't dispose other clientObjects, we are disposing clientObjects by garbage collection 
            var ctx = new ConnectorClientContext(serverName);
            try
            {
                // An ArgumentException raised while building credentials is reported as an
                // authorization failure, after the unused context is disposed.
                ctx.Credentials = loginInfo.GetCredentials();                
            }
            catch (System.ArgumentException e)
            {
                ctx.Dispose();
                throw new System.UnauthorizedAccessException(e.Message);
            }

            ctx.ExecutingWebRequest += (object s, WebRequestEventArgs e) =>
            {
						if (proxyName != null) e.WebRequestExecutor.WebRequest.Proxy = new WebProxy(proxyName);
                        // Proxy credentials are set on every request, even when proxyName is null.
                        // In that case they apply to the proxy the request already carries.
                        e.WebRequestExecutor.WebRequest.Proxy.Credentials = proxyLoginInfo.GetCredentials();               
            };

            ctx.Load(ctx.Web);
            ctx.Load(ctx.Web.CurrentUser);
            ctx.Load(ctx.Site, site => site.MaxItemsPerThrottledOperation);


            try
            {
                // The three loads go out in one round trip, which checks the URL and credentials
                // before the container is returned. This round trip also counts toward
                // TotalRequestCount.
                ctx.ExecuteQuery();
            }
            catch (System.Exception e)
            {
                ctx.Dispose();
                if (IsAuthenticationProblem(e))
                {
                    throw new System.UnauthorizedAccessException(e.Message);                }
                else
                {
                    throw;
                }
            }

            return new ClientContextContainer(ctx);
        }

        /// <summary>
        /// Treats HTTP 401 and 403 responses and the listed credential exception types as
        /// authentication problems. CreateInstance rethrows any other exception unchanged.
        /// </summary>
        private static bool IsAuthenticationProblem(System.Exception e) {
            if(e is WebException) {
                 var webEx = (WebException)e;
                 if(webEx.Response is HttpWebResponse) {
                      var httpResponse = (HttpWebResponse)webEx.Response;
                      if(httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Forbidden){
                        return true;
                      }
                 }
            }

            if(e is IdcrlException){
                return true;
            }

            if(e is ServerUnauthorizedAccessException){
                return true;
            }

            if(e is System.UnauthorizedAccessException){
                return true;
            }

            if(e is AuthenticationException){
               return true;
            }

            return false;
        }
    }
}
