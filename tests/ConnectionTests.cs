/*
 * Covers how a Connector is pointed at a server and what it then reports. It checks the three
 * sign-in methods and the site addresses they give, the failures for a bad password or an unknown
 * site, the proxy settings seen on the outgoing web request, and the ConnectorInfo description. It
 * also checks the static Register and Unregister methods, which write and remove COM surrogate
 * entries under HKEY_CLASSES_ROOT.
 */
using System;
using System.Net;
using Microsoft.Win32;
using Xunit;

namespace SPConnectorLib.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void SignInGivesTheSiteAddressesForTheSiteAndASubweb()
        {
            IConnector connector = new Connector();
            // The address is given without a scheme. The connector is expected to add http and
            // report the same full site URL that TestSite.Url holds.
            connector.SetServerInfo("localhost/sites/demo", "bob", "bob-pw", "DEMO");
            Assert.Equal(TestSite.Url, connector.GetSiteFullUrl());
            Assert.Equal("/sites/demo", connector.GetSiteServerRelativeUrl());
            Assert.Equal("http://localhost", connector.GetServerRootUrl());

            // Signing in again with a subweb URL switches the site, while the server root stays
            // the same.
            connector.SetServerInfoWithDefaultCredentials(TestSite.Url + "/projects");
            Assert.Equal("/sites/demo/projects", connector.GetSiteServerRelativeUrl());
            Assert.Equal("http://localhost", connector.GetServerRootUrl());

            // The online sign-in takes an e-mail style user name and a password, with no domain.
            connector.SetSpOnlineServerInfo(TestSite.Url, "rita@demo.example", "rita-pw");
            Assert.Equal("/sites/demo", connector.GetSiteServerRelativeUrl());
        }

        [Fact]
        public void AWrongPasswordOrAnUnknownSiteFails()
        {
            IConnector connector = new Connector();
            // Setting credentials does not fail on its own. The wrong password only shows up when
            // the first request runs, as UnauthorizedAccessException.
            connector.SetServerInfo(TestSite.Url, "bob", "wrong", "DEMO");
            Assert.Throws<UnauthorizedAccessException>(() => connector.GetSiteServerRelativeUrl());
            connector.SetSpOnlineServerInfo(TestSite.Url, "bob@demo.example", "wrong");
            Assert.Throws<UnauthorizedAccessException>(() => connector.GetSiteServerRelativeUrl());
            connector.SetServerInfo(TestSite.Url + "/nowhere", "bob", "bob-pw", "DEMO");
            // A good password with an unknown site path fails with WebException instead.
            Assert.Throws<WebException>(() => connector.GetSiteServerRelativeUrl());
        }

        [Fact]
        public void TheNextRequestCarriesTheProxyAndItsCredentials()
        {
            var connector = TestSite.Connect();
            connector.SetProxy("proxy.example:8080", "pete", "pete-pw", "NET");
            IWebProxy proxy = null;
            // The handler records the proxy of each request sent through this client context. It
            // can only fire if GetDocumentLibraries goes through the same context, which this test
            // relies on.
            connector.createClientContext().Context().ExecutingWebRequest += (s, e) => proxy = e.WebRequestExecutor.WebRequest.Proxy;
            // The proxy address given without a scheme is expected to become an http URI, and the
            // proxy credentials carry the given user name.
            Assert.Equal(5, connector.GetDocumentLibraries().Count());
            Assert.Equal(new Uri("http://proxy.example:8080"), ((WebProxy)proxy).Address);
            Assert.Equal("pete", ((NetworkCredential)proxy.Credentials).UserName);

            // With default credentials, the proxy carries the CredentialCache.DefaultCredentials
            // object itself, checked by reference.
            connector.SetProxyWithDefaultCredentials("proxy.example:8080");
            connector.createClientContext().Context().ExecutingWebRequest += (s, e) => proxy = e.WebRequestExecutor.WebRequest.Proxy;
            connector.GetDocumentLibraries();
            Assert.Same(CredentialCache.DefaultCredentials, proxy.Credentials);

            // After a reset the request no longer goes to the test proxy address. The proxy may be
            // null or some other proxy, which is why the cast is conditional.
            connector.ResetProxy();
            connector.createClientContext().Context().ExecutingWebRequest += (s, e) => proxy = e.WebRequestExecutor.WebRequest.Proxy;
            connector.GetDocumentLibraries();
            Assert.NotEqual(new Uri("http://proxy.example:8080"), (proxy as WebProxy)?.Address);
        }

        [Fact]
        public void ConnectorInfoTellsTheClientObjectModel()
        {
            IConnectorInfo info = new ConnectorInfo();
            Assert.Equal(ConnectorType.ClientObjectModel, info.Type());
            Assert.True(info.IsAvailable());
        }

        [Fact]
        public void RegistrationWritesAndRemovesTheSurrogateEntries()
        {
            // Each of these four classes has static Register and Unregister methods that take its
            // Type; they are called by reflection.
            foreach (Type type in new[] { typeof(Connector), typeof(ConnectorInfo), typeof(MetadataCollection), typeof(ObjectFactory) })
            {
                string clsid = type.GUID.ToString("B");
                // The CLSID key is deleted first so that Register runs against a missing key.
                // Passing false keeps the delete quiet when the key is already absent.
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid, false);
                var register = type.GetMethod("Register");
                // Invoke wraps whatever the method throws, so the message is checked on the inner
                // exception.
                var error = Assert.Throws<System.Reflection.TargetInvocationException>(() => register.Invoke(null, new object[] { type }));
                Assert.Equal(@"Unable to open reg key CLSID\" + clsid, error.InnerException.Message);

                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
                    key.SetValue("", type.FullName);
                // With the key present, Register adds an AppID value equal to the CLSID. It also
                // creates an AppID key of the same name, whose default value is the type name and
                // whose empty DllSurrogate value selects the system-supplied surrogate.
                register.Invoke(null, new object[] { type });
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid))
                    Assert.Equal(clsid, key.GetValue("AppID"));
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"AppID\" + clsid))
                {
                    Assert.Equal(type.FullName, key.GetValue(""));
                    Assert.Equal("", key.GetValue("DllSurrogate"));
                }

                // Unregister removes the AppID value and the AppID key but leaves the CLSID key,
                // which the test then deletes itself.
                type.GetMethod("Unregister").Invoke(null, new object[] { type });
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid))
                    Assert.Null(key.GetValue("AppID"));
                Assert.Null(Registry.ClassesRoot.OpenSubKey(@"AppID\" + clsid));
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid, false);
            }
        }
    }
}
