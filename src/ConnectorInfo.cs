/*
 * Tells COM callers that this connector uses the SharePoint client object model, and reports it
 * available only if constructing a CamlQuery succeeds.
 */
using System;
using Microsoft.SharePoint.Client;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{


	[ComVisible(true)]
	[Guid("80660dc3-bf88-4915-95fa-a332db92a453")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ConnectorInfo : IConnectorInfo
	{
		[ComRegisterFunction]
		public static void Register(Type t) { ComRegistrator.EnableDllSurrogate(t, ""); }
		[ComUnregisterFunction]
		public static void Unregister(Type t) { ComRegistrator.DisableDllSurrogate(t); }

		public ConnectorType Type() { return ConnectorType.ClientObjectModel; }
		public bool IsAvailable() {
			try {
				isAvailable();
			} catch (Exception) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Any exception here, including a client assembly that cannot be loaded, makes IsAvailable
		/// return false.
		/// </summary>
		void isAvailable() {
			CamlQuery q = new CamlQuery();
		}
	}

}
