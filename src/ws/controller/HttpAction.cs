/*
 * Handles one action request by writing into the response, which the server closes afterwards.
 */
using System.Net;
using System.Security.Principal;

namespace jp.co.belnoria.ws.controller
{
    public interface HttpAction
    {
        void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response);
    }
}
