/*
 * Saves the master settings posted from the edit form. Parameters without an underscore become
 * plain properties. Those with an underscore are split into a column name and a flag and grouped
 * per column. Only columns carrying at least one of the full, part, dupe or create flags are
 * passed to DefaultMasterManager.save, together with the plain properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Net;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.impl.ios.master;
using Util;
using jp.co.belnoria.ios.master;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "SaveMaster")]
    public class SaveMasterAction : HttpAction
    {
        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            Dictionary<string, string> dictProp = new Dictionary<string, string>();
            var dictColumns = new Dictionary<string, Dictionary<string, string>>();

            foreach (var kvp in request.Parameter)
            {
                if(kvp.Key.Contains("_")){
                    var key = kvp.Key;
                    var val = kvp.Value;
                    // Splitting at the last underscore lets column names contain underscores:
                    // "Wi_Fi_full" gives column "Wi_Fi" and flag "full".
                    var name = key.Substring(0, key.LastIndexOf('_'));
                    var prop = key.Substring(key.LastIndexOf('_') + 1);

                    Dictionary<string, string> prps = null;
                    if (dictColumns.TryGetValue(name, out prps))
                    {
                        // Dictionary.Add throws if the same column and flag arrive twice; a
                        // repeated plain key throws the same way at dictProp.Add.
                        prps.Add(prop, val);
                    }
                    else
                    {
                        prps = new Dictionary<string, string>();
                        prps.Add(prop, val);
                        dictColumns.Add(name, prps);

                    }
                    
                    continue;
                }
                dictProp.Add(kvp.Key, kvp.Value);
            }

            var dictColumns_matched = new Dictionary<string, Dictionary<string, string>>();
            foreach (var k in dictColumns.Keys)
            {
                // Columns whose only flags are other names are dropped here.
                if (dictColumns[k].ContainsKey("full") ||
                    dictColumns[k].ContainsKey("part") ||
                    dictColumns[k].ContainsKey("dupe") ||
                    dictColumns[k].ContainsKey("create"))
                {
                    dictColumns_matched.Add(k, dictColumns[k]);
                }
            }

            DefaultMasterManager m = new DefaultMasterManager();
            m.save(dictProp, dictColumns_matched);

       }
   }
}
