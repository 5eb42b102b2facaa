/*
 * Builds the device choice rows of a selection form. When the ExistMaster parameter parses as
 * true, it first adds a pre-checked radio button with an empty value labelled 変更しない. It also
 * echoes ExistMaster back as a hidden field. Each device, oldest registration first, is then
 * rendered through deviceselector.xslt with a null parameter set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Reflection;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.diff;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module( Name="DeviceSelector" )]
    public class DeviceSelectorHelper : ITagHelper
    {
        object ITagHelper.Process( object obj )
        {
			var f = DeviceManagerFactory.newFactory();
		    var m = f.newManager();
		    m.UpdateAll( false );

            // The caller must pass a RequestParser; any other object makes the cast throw.
            var param = (RequestParser)obj;
            string exists = param.GetParameter( "ExistMaster" );
            var buf = new StringBuilder();
            if( !string.IsNullOrEmpty(exists) )
            {
                bool v = false;
                // bool.TryParse ignores case, so "True" or "true" adds the extra row. Inputs such
                // as "false", "1" or unparsable text add nothing.
                if( bool.TryParse( exists, out v ) )
                {
                    if( v )
                    {
                        buf.AppendFormat( "\r\n        <tr>\r\n          <td class=\"t_line07\">\r\n            <input type=\"radio\" name=\"SelectedDevice\" value=\"\" checked />変更しない\r\n          </td>\r\n          <td class=\"t_line01 no_img\"></td>\r\n          <td class=\"t_line01 no_img\"></td>\r\n        </tr>" );
                        // Attribute encoding turns a quote in the value into &quot;, so it stays
                        // inside the value attribute.
                        buf.AppendFormat( "<input type=\"hidden\" name=\"ExistMaster\" value=\"{0}\" />", HttpUtility.HtmlAttributeEncode( exists ) );
                    }
                }
            }
            var transformerFormat = ".\\xslt\\deviceselector.xslt";
            Dictionary<string, object> dparams = null;
            foreach( var device in m.List().OrderBy( n => n.Registered ) )
            {
                using( var stream = device.OpenStream() )
                {
                    var outputText = Util.XML.XslTransformToString( stream, transformerFormat, dparams );
                    buf.Append( outputText );
                }
            }
            return buf.ToString();
        }
    }
}
