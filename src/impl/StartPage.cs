using System;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.auth;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios
{
    [Module( Name="devTANC" )]
    public class StartPage : IStartPage
    {
		Uri IStartPage.StartPage( int port )
		{
			return new Uri( string.Format( "http://localhost:{0}/Default/html/home", port ) );
		}
    }
}
