/*
 * Renders the device list table as HTML, reusing a cached copy when nothing it depends on has
 * changed. The cache test compares four static timestamps shared by all calls: device last update,
 * last collation, checker date and master modified time. On a miss it starts from an HTML header
 * template and transforms each device's stream through XSLT, passing status parameters for two
 * columns. It then appends the closing table tag and rewrites the cache file. Devices are listed
 * newest registration first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.diff;
using jp.co.belnoria.ios.Validation;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ios.check;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module( Name="DeviceList" )]
    public class DeviceListHelper : ITagHelper
    {
        /// <summary>
        /// Combined with the program directory to give the cache file path.
        /// </summary>
        const string ListFile = @"htdocs\cache\DeviceList.html";
        /// <summary>
        /// These are static, so the snapshots last across requests for the life of the process.
        /// They start at DateTime.MinValue, so the first call after start-up normally rebuilds the
        /// cache.
        /// </summary>
        static DateTime lastupdated;
        static DateTime lastcollation;
        static DateTime masterModified;
        static DateTime checklist;
        object ITagHelper.Process( object obj )
        {
            var df = DeviceManagerFactory.newFactory();
            var m = df.newManager();
            m.UpdateAll( true );

            var mf = MasterManagerFactory.newFactory();
            var mm = mf.newManager();
            var cf = CheckerManagerFactory.newFactory();
            var cm = cf.newChecker();
            // Load runs before cm.Date, Exists and IsEnabled are read below.
            cm.Load();

            var appdir = Util.Application.GetProgramDirectory();
            var cachefile = Path.Combine( appdir, ListFile );

            if( File.Exists( cachefile ) )
            {
                // When no master exists, its modified time is ignored; otherwise it must equal the
                // stored snapshot. In both cases the device and checker timestamps must also be
                // unchanged before the cached HTML is returned.
                if( !mm.Current.Exists || ( mm.Current.Exists && masterModified == mm.Current.Modified ) )
                {
                    if( lastupdated == m.LastUpdate && lastcollation == m.LastCollation && checklist == cm.Date )
                    {
                        return File.ReadAllText( cachefile );
                    }
                }
            }

            // Snapshots are taken before rendering, so the cache written at the end goes with
            // these values. masterModified keeps its old value when no master exists.
            checklist = cm.Date;
            lastupdated = m.LastUpdate;
            lastcollation = m.LastCollation;
            if( mm.Current.Exists )
            {
                masterModified = mm.Current.Modified;
            }
            int count=0;
            var formatListFile = File.ReadAllText( ".\\htdocs\\helper\\DeviceList.html" );
            var stringbuf = new StringBuilder();
            stringbuf.Append( formatListFile );
            // Devices whose OpenStream returns null produce no row and do not advance count, so
            // count numbers only rendered rows.
            foreach( var device in m.List().OrderByDescending( n => n.Registered ) )
            {
                using( Stream dstream = device.OpenStream() )
                {
                    if( dstream != null )
                    {
                        var dparams = new Dictionary<string, object>();

                        dparams.Add( "uuid", device.UUID );
                        dparams.Add( "count", count++ );

                        // The first column is gray with sortkey 1 and no link when the device is
                        // unchecked or fails hash validation. It is green with sortkey 3 when
                        // matched, and red with sortkey 2 otherwise.
                        string ball = "images/ball_gray.gif";
                        int sortkey = 1;
                        bool islink = false;

                        if( device.IsChecked )
                        {
                            if( !Validator.ValidateHash( device ) )
                            {
                                ball = "images/ball_gray.gif";
                                sortkey = 1;
                                islink = false;
                            }
                            else if( device.IsMatched )
                            {
                                ball = "images/ball_green.png";
                                sortkey = 3;
                                islink = true;
                            }
                            else
                            {
                                ball = "images/ball_red.png";
                                sortkey = 2;
                                islink = true;
                            }
                        }

                        dparams.Add( "ball", ball );
                        dparams.Add( "sortkey", sortkey );
                        dparams.Add( "islink", islink.ToString().ToLower() );


                        bool islink2 = false;
                        var key = "";
                        bool duplicate = false;
                        bool inlist = true;

                        // The second column applies only to checked devices when the checker
                        // exists and is enabled, and it starts from the first column's ball and
                        // sortkey. A non-empty duplicate value gives a red cube with sortkey 3 and
                        // sets key to that value. An all value of true gives green with sortkey 1,
                        // and anything else gives red with sortkey 2. A null result gives red, not
                        // in list, with sortkey 4. In the else branch, show is false and sortkey2
                        // is 1, while ball2 keeps the first column's ball.
                        if( device.IsChecked && cm.Exists && cm.IsEnabled )
                        {
                            var res = cm.Current.Result( device );
                            if( res != null )
                            {
                                // The result must hold a key entry. The duplicate and all lookups
                                // are optional and are left null when absent.
                                key = res["key"].ToString();

                                object dup;
                                res.TryGetValue( "duplicate", out dup );

                                object all;
                                res.TryGetValue( "all", out all );

                                if( !string.IsNullOrEmpty( (string)dup ) )
                                {
                                    ball = "images/cube_red.gif";
                                    islink2 = true;
                                    key = (string)dup;
                                    duplicate = true;
                                    inlist = true;
                                    sortkey = 3;
                                }
                                else if( (bool)all )
                                {
                                    ball = "images/ball_green.png";
                                    islink2 = true;
                                    inlist = true;
                                    sortkey = 1;
                                }
                                else
                                {
                                    sortkey = 2;
                                    inlist = true;
                                    islink2 = true;
                                    ball = "images/ball_red.png";
                                }
                            }
                            else
                            {
                                ball = "images/ball_red.png";
                                islink2 = true;
                                inlist = false;
                                sortkey = 4;
                            }
                            dparams.Add("show", "true");
                        }
                        else
                        {
                            dparams.Add("show", "false");
                            sortkey = 1;
                        }

                        dparams.Add( "ball2", ball );
                        dparams.Add( "sortkey2", sortkey );
                        dparams.Add( "islink2", islink2.ToString().ToLower() );
                        dparams.Add( "key", key );
                        dparams.Add( "duplicate", duplicate.ToString().ToLower() );
                        dparams.Add( "inlist", inlist.ToString().ToLower() );

                        var transformerFormat = ".\\xslt\\devicelist.xslt";

                        var outputText = Util.XML.XslTransformToString( dstream, transformerFormat, dparams );
                        // The transform output is itself a format string. {0} becomes the
                        // second-column ball and {1} its sortkey, both as set by the second-column
                        // logic.
                        var str = string.Format(outputText, ball, sortkey);
                        stringbuf.AppendLine( str );
                        dstream.Close();
                    }
                }
            }
            stringbuf.Append( "</table>" );
            var returnstring = stringbuf.ToString();
            if( !Directory.Exists(@".\htdocs\cache") )
            {
                Directory.CreateDirectory(@".\htdocs\cache");
            }
            // The cache file is overwritten with the fresh HTML, which matches the snapshots taken
            // above.
            File.WriteAllText(cachefile, returnstring);
            return returnstring;
        }
    }
}
