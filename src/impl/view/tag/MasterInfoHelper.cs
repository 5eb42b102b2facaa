/*
 * Renders the master information panel by filling the template htdocs\helper\MasterInfo.html with
 * details of the current master and with the device count. When no master exists, a notice is
 * prepended and the template receives a create label, blank fields and "false". Otherwise it
 * receives an edit label, the master's name and times, "true" and the HTML-encoded project name.
 */
using System.Text;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using Util;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.impl.ios.master;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "MasterInfo")]
    public class MasterInfoHelper : ITagHelper
    {
        object ITagHelper.Process(object obj)
        {
            MasterManagerFactory f = MasterManagerFactory.newFactory(null);
            IMasterManager m = f.newManager();
            IMasterInfo master = m.Current;



            DeviceManagerFactory df = DeviceManagerFactory.newFactory(null);
            IDeviceManager dm = df.newManager();
            dm.UpdateAll(false);

            int count = dm.CountDevice();

            string format = System.IO.File.ReadAllText(".\\htdocs\\helper\\MasterInfo.html");

            StringBuilder builder = new StringBuilder();
            if (!master.Exists)
            {
                builder.Append(@"<p class=""msg"">マスター設定デバイスが設定されていません。</p>");
            }
            // With no master and no devices, the control becomes a plain button whose onclick
            // shows an alert asking to collect at least one device first. The template must use
            // placeholders {0} to {7} and double any literal braces, or AppendFormat throws.
            builder.AppendFormat(format,
                    !master.Exists ? "新規作成" : "編集",
                    !master.Exists ? "" : master.Name,
                    !master.Exists ? "" : master.Modified.ToString("F"),
                    !master.Exists ? "" : master.Created.ToString("F"),
                    !master.Exists ? "false" : "true",
                    !master.Exists && count == 0 ? "button" : "submit",
                    !master.Exists && count == 0 ? @"onclick=""window.alert('デバイス情報が1台も取得されていません。\r\n1台以上のデバイス情報を取得してから行って下さい。');""" : "",
                    !master.Exists ? "" : System.Web.HttpUtility.HtmlEncode(master.ProjectName) );
            

            return builder.ToString();
        }
    }
}
