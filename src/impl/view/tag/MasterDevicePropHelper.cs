/*
 * Tag helper that renders the current master's device name, last-modified time and creation time
 * as a small HTML table, leaving each cell blank when no master exists. It ignores its argument
 * and builds a DefaultMasterManager directly instead of going through the plugin factory.
 */
using System.Text;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using IP = jp.co.belnoria.ios.property;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.impl.ios.master;
using Util;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module(Name = "MasterDeviceProp")]
    public class MasterDevicePropHelper : ITagHelper
    {
        public object Process(object obj)
        {
            IMasterManager m = new DefaultMasterManager();
            IMasterInfo master = m.Current;

            StringBuilder builder = new StringBuilder(); 
            builder.AppendFormat(@"<table class=""console"">
<tr>
<th width=""100px"">マスター設定デバイス名</th>
<td width=""100px"">{0}</td>
</tr><tr>
<th>最終更新日時</th>
<td>{1}</td>
</tr><tr>
<th>作成日時</th>
<td>{2}</td>
</tr></table>",
                    !master.Exists  ? "" : m.Current.Name,
                    !master.Exists ? "" : m.Current.Modified.ToString("F"),
                    !master.Exists  ? "" : m.Current.Created.ToString("F"));
            return builder.ToString();
        }
    }
}
