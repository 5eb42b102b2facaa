/*
 * Contract for getting a start-page Uri from a port number.
 */
using System;

namespace jp.co.belnoria.ws
{
    public interface IStartPage
    {
        Uri StartPage(int port);
    }
}
