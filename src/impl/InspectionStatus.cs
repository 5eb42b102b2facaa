/*
 * Returns the contents of status.xml from the working directory as an XML response. Any read
 * failure, such as a missing file, is swallowed. In that case the body is empty but the XML
 * content type is still set.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Web;
using System.Security.Principal;
using System.Collections.Generic;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.auth;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.check;

using jp.co.belnoria.ios.diff;


namespace jp.co.belnoria.impl.ios
{
    [Module( Name="InspectionStatus" )]
    public class InspectionStatusAction : HttpAction
    {
#region HttpAction (継承)
        void HttpAction.Proceed( RequestParser request, IPrincipal user, HttpListenerResponse response )
        {
            string status = "";
            try
            {
                status = File.ReadAllText( ".\\status.xml" );
            }
            catch{}

            response.ContentType = "application/xml";

            using (var ms = new MemoryStream())
            {
                // The text is written as UTF-8 bytes without a byte order mark.
                byte[] encodedStrings = Encoding.UTF8.GetBytes(status);
                ms.Write(encodedStrings, 0, encodedStrings.Length);

                ms.Position = 0;
                ms.CopyTo(response.OutputStream);
                ms.Close();
            }
        }
#endregion
    }
}
