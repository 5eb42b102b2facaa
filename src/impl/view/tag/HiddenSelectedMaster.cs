/*
 * Carries the SelectedDevice and ExistMaster request parameters forward as hidden form fields, so
 * the next form post sends them again. Each value is attribute-encoded before it is placed in the
 * value attribute.
 */
using System.Text;
using System.Web;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.diff;
using jp.co.belnoria.ios.Validation;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ios.compare;
using jp.co.belnoria.ios.compare.diff;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module( Name="HiddenSelectedMaster" )]
    public class HiddenSelectedMaster : ITagHelper
    {
		object ITagHelper.Process( object obj )
		{
            // obj must be a RequestParser; any other object makes the cast throw.
            var param = (RequestParser)obj;
            string prevdevice = param.GetParameter( "SelectedDevice" );
            string exists = param.GetParameter( "ExistMaster" );
            var sb = new StringBuilder();
            sb.AppendFormat( "<input type=\"hidden\" name=\"SelectedDevice\" value=\"{0}\" />", HttpUtility.HtmlAttributeEncode( prevdevice ) );
            sb.AppendFormat( "<input type=\"hidden\" name=\"ExistMaster\" value=\"{0}\" />"   , HttpUtility.HtmlAttributeEncode( exists ) );
            return sb.ToString();
        }
    }
}
