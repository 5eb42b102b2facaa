/*
 * Lists master backups as HTML rows inside the MasterList.html template, filtered by an optional
 * date range and a project name fragment and ordered by backup time, oldest first. Each row has
 * restore and delete buttons that pass the backup's file name to the page's restore and del
 * scripts.
 */
using System;
using System.Linq;
using System.Text;
using jp.co.belnoria.ios.master;
using Util;
using System.IO;
using System.Web;

namespace jp.co.belnoria.impl.ios.view.tag
{
	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.view.tag;

	[Module(Name = "MasterList")]
	public class MasterListHelper : ITagHelper
	{
		#region ITagHelper メンバ

		object ITagHelper.Process(object obj)
		{
			RequestParser request = obj as RequestParser;

			// パラメータのチェック
			DateTime dtStart;
			bool bStart;
			bStart = false; dtStart = DateTime.MinValue;
			string start = request.GetParameter("datestart");
			if(!string.IsNullOrEmpty(start))
			{
				// A date that fails to parse leaves its flag false, so that bound is not applied.
				bStart = DateTime.TryParse(start, out dtStart);
			}
			DateTime dtEnd;
			bool bEnd;
			bEnd = false; dtEnd = DateTime.MaxValue;
			string end = request.GetParameter("dateend");
			if(!string.IsNullOrEmpty(end))
			{
				bEnd = DateTime.TryParse(end, out dtEnd);
			}
			string name = request.GetParameter("backupStr");

			MasterManagerFactory factory = MasterManagerFactory.newFactory(null);
			IMasterManager manager = factory.newManager();

			string template = File.ReadAllText(@".\htdocs\helper\MasterList.html");

			StringBuilder buffer = new StringBuilder();
			foreach (var info in manager.BackupList()
				.Where(n => {
					// start以前とend以降はだめよ
					if (bStart && n.Backuped < dtStart) return false;
					// The start bound compares full timestamps, but the end bound compares only
					// the backup's date, so an end given as a plain day keeps every backup from
					// that day.
					if(bEnd)
					{
						if(dtEnd < n.Backuped.Date) return false;
					}
					if (!string.IsNullOrEmpty(name))
					{
						// The name filter is a case-insensitive substring match on the project
						// name.
						if (n.ProjectName.IndexOf(name, StringComparison.OrdinalIgnoreCase)<0)
						{
							return false;
						}
					}
					return true;
				})
				.OrderBy(n=>n.Backuped)
			)
			{
				// ファイル名だけ
				string path = Path.GetFileName(info.SourceName);
				// Only the file name from SourceName goes into the script calls, and the project
				// name is HTML-encoded before output.
				buffer.Append("<tr>");
				buffer.Append("<td class=\"t_line02 no_img\">");
				buffer.AppendFormat("<input type=\"button\" value=\"復元\" onclick=\"restore('{0}')\">", path);
				buffer.Append("</td>");
				buffer.AppendFormat("<td class=\"t_line01 no_img\">{0}</td>", info.Backuped.ToString("F"));
				buffer.AppendFormat("<td class=\"t_line01 no_img\">{0}</td>", HttpUtility.HtmlEncode(info.ProjectName));
				buffer.Append("<td class=\"t_line02 no_img\">");
				buffer.AppendFormat("<input type=\"button\" value=\"削除\" onclick=\"del('{0}')\">", path);
				buffer.Append("</td>");
				buffer.AppendLine("</tr>");
			}


			string ret = string.Format(template, buffer.ToString());
			return ret;

		}

		#endregion
	}
}
