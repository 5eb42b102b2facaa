/*
 * Builds a zip export of the device inventory and writes back only its download name. It refreshes
 * device state and writes several CSV files into a temp directory: a device summary from a text
 * template, master settings through XSLT when both source files exist, and one CSV per device made
 * from its comparison result. Uniqueness checks run over all devices before the per-device export.
 * The temp directory is then zipped to export.zip, whose path FileName exposes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

using jp.co.belnoria.devtanck;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.diff;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios
{
    [Module( Name="ExportAll" )]
    public class ExportAllAction : HttpAction, IExportAction
    {
        /// <summary>
        /// Holds a value only after Proceed has saved the archive; it is null before that.
        /// </summary>
        string _path;
        public string FileName { get { return _path; } }
#region HttpAction (継承)
        void HttpAction.Proceed( RequestParser request, IPrincipal user, HttpListenerResponse response )
        {
            // One timestamp serves every file name suffix and every output date, so all files of
            // one export share it. For example, a time of 14:05:09 ends the suffix with _140509.
            DateTime now = DateTime.Now;
            string filedate = now.ToString( "_yyyyMMdd_HHmmss" );
            string tempdir = Util.FileUtil.GetTempPath();
            Directory.CreateDirectory( tempdir );

            // This content type marks the body as a file name rather than file content.
            response.ContentType = "application/x-iosinspector-filename";

            var f = MasterManagerFactory.newFactory();
            var master = f.newManager().Current;

            var df = DeviceManagerFactory.newFactory();
            var m = df.newManager();
            m.UpdateAll( false );

            // The template is a composite format string. Placeholders {0} to {8} take, in order,
            // the output time, master name, master modified and created times, total unmatched
            // files, last collation time, device count, unmatched device count and the device
            // rows.
            string csvformat = File.ReadAllText( "csv\\devicelist.csv", Encoding.UTF8 );
            int unmatchfiles = 0;
            var deviceBlock = new StringBuilder();
            foreach( var device in m.List() )
            {
                // Quotes in device names are doubled for CSV, so a"b becomes "a""b". The last
                // column holds ○ when the device matches and × otherwise.
                deviceBlock.AppendFormat( "\"{0}\",{1},{2}", device.Name.Replace( "\"", "\"\"" ), device.Registered.ToString( "F" ) , device.IsMatched ? "○":"×" );
                deviceBlock.AppendLine();
                unmatchfiles += device.UnMatchCount;
            }
            string deviceInfo = string.Format( csvformat
                                                    , now.ToString( "F" )
                                                    , master.Name
                                                    , master.Modified.ToString( "F" )
                                                    , master.Created.ToString( "F" )
                                                    , unmatchfiles
                                                    , m.LastCollation.ToString( "F" )
                                                    , m.CountDevice()
                                                    , m.CountUnmatchDevice()
                                                    , deviceBlock.ToString() );
            File.WriteAllText( tempdir + "\\取得デバイス一覧" + filedate + ".csv", deviceInfo, Encoding.UTF8 );

            string masterfile = ".\\conf\\master.xml";
            string xslMaster = ".\\xslt\\masterCSV.xslt";
            if( File.Exists( masterfile ) &&  File.Exists( xslMaster ) ) 
            {
                var masterParams = new Dictionary<string, object>();
                masterParams.Add( "outputdate", now.ToString( "F" ) );
                masterParams.Add( "mastername", master.Name );
                masterParams.Add( "modified", master.Modified.ToString( "F" ) );
                masterParams.Add( "created", master.Created.ToString( "F" ) );

                var src = Util.XML.XslTransformToString( masterfile, xslMaster, masterParams );
                File.WriteAllText( tempdir + "\\マスター設定" + filedate + ".csv", src, Encoding.UTF8 );
            }

            // The checker is reset and CheckUnique then runs for every device in parallel. This
            // pass completes before the export loop starts.
            UniqueChecker.Init();
            Parallel.ForEach( m.List(), delegate( IDeviceInfo dev ) 
            {
                dev.CheckUnique();
            } );

            object syncObject = new object();
            Parallel.ForEach( m.List(), delegate( IDeviceInfo dev ) 
            {
                using( Stream dstream = dev.OpenStream() )
                using( var estream = DiffManager.Compare( dstream ) )
                {
                    // The comparison stream is rewound so the transform reads it from the start.
                    estream.Position = 0;

                    var dparams = new Dictionary<string, object>();
                    dparams.Add( "outputdate", now.ToString( "F" ) );
                    dparams.Add( "mastername", master.Name );
                    dparams.Add( "devicename", dev.Name );
                    dparams.Add( "modified", master.Modified.ToString( "F" ) );
                    dparams.Add( "created", dev.Registered.ToString( "F" ) );
                    dparams.Add( "count", dev.UnMatchCount );

                    var transformerFormat = ".\\xslt\\deviceCSV.xslt";

                    var    outputText = Util.XML.XslTransformToString( estream, transformerFormat, dparams );
                    string filename   = tempdir + "\\" + dev.Name + filedate + ".csv";
                    int    serial     = 1;
                    // The lock keeps the existence test and the write together, so devices with
                    // the same name get distinct files. The second becomes Name(1) plus the
                    // suffix, and a third becomes Name(2).
                    lock( syncObject )
                    {
                        while( File.Exists( filename ) )
                        {
                            filename = tempdir + "\\" + dev.Name + "(" + serial + ")" + filedate + ".csv";
                            serial++;
                        }
                        File.WriteAllText( filename, outputText, Encoding.UTF8 );
                    }
                }
            } );

            // The archive path is fixed, so every export saves to the same export.zip in the temp
            // directory.
            _path = Path.Combine( tempdir, "export.zip" );

            using( var zip = new Ionic.Zip.ZipFile( Encoding.GetEncoding("Shift_JIS") ) )//WinZipは日本語パスはCP932かShift_JIS
            {
                zip.AddDirectory( tempdir );
                zip.Save( _path );
            }

                response.ContentEncoding = Encoding.UTF8;
                // Only this name, as UTF-8 bytes, goes into the body; the archive itself stays at
                // the path in FileName.
                var downloadname = "エクスポート" + filedate + ".zip";
                using( var ms = new MemoryStream() )
                {
                    byte[] encodedStrings = Encoding.UTF8.GetBytes( downloadname );
                    ms.Write( encodedStrings, 0, encodedStrings.Length );

                    ms.Position=0;
                    ms.CopyTo( response.OutputStream );
                    ms.Close();
                }
        }
#endregion
    }
}
