/*
 * HTTP action that deletes every stored device through a device manager from the default factory,
 * then sets a success content type. The request and user are not consulted.
 */
using System.Net;
using System.Security.Principal;
using System.Xml.XPath;
using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.impl.ios.util;
using jp.co.belnoria.impl.ios.master;
using Util;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios {
    [Module(Name = "DeleteAll")]
    public class DeleteAllAction : HttpAction {
        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response) {
            DeviceManagerFactory fact = DeviceManagerFactory.newFactory(null);
            IDeviceManager dm = fact.newManager();
            dm.DeleteAll(true);
            // The content type is set only after DeleteAll returns, so an exception there leaves
            // it unset.
            response.ContentType = "application/x-inspector-deleteall-success";
        }

    }
}
