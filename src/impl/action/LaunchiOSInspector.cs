/*
 * Starts or stops one external inspector process shared by all requests. A non-empty stop
 * parameter asks a running process to end by writing to its redirected standard input and then
 * closing it. If the process has not exited within ten seconds, Kill forces it down. Without stop,
 * a new process is started only when none is running. The static write lock covers both paths, so
 * two concurrent requests cannot start two processes.
 */
using System.Net;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.io;
using System.Diagnostics;
using Util;
using System.Threading;

namespace jp.co.belnoria.impl.ios.action
{
    [Module(Name = "LaunchiOSInspector")]
    public class LaunchiOSInspector : HttpAction
    {
        /// <summary>
        /// When iTunes is not 64-bit this is replaced by the 32-bit executable name, and the change
        /// stays in the static field for every later start and for Kill.
        /// </summary>
        private static string exeName = "iOSInspector64.exe";
        private static Process _p;
        private static ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        public void Proceed(RequestParser request, System.Security.Principal.IPrincipal user, System.Net.HttpListenerResponse response)
        {

            string halt = request.GetParameter("stop");
            if (!string.IsNullOrEmpty(halt))
            {
                try
                {
                    locker.EnterWriteLock();
                    if (_p != null && _p.HasExited == false)
                    {
                        _p.StandardInput.Write("aaa");
                        _p.StandardInput.Close();
                        if(!_p.WaitForExit(10000)){
                           Kill();
                        }
                    }
                }
                finally
                {
                    locker.ExitWriteLock();
                }
                return;
            }
            string programFolder = Application.GetProgramDirectory();
                
                if (Application.iTunesIs64() == false)
                {
                    exeName = "iOSInspector.exe";
                }

            try
            {
                locker.EnterWriteLock();
                if (_p != null && _p.HasExited == false)
                {
                    return;
                }
                // Shell execution is off because standard input can only be redirected that way,
                // and the stop path depends on that input.
                _p = Process.Start(new ProcessStartInfo()
                {
                    FileName = exeName,
                    WorkingDirectory = programFolder,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true
                });
            }
            finally
            {
                locker.ExitWriteLock();
            }

        }

        public void Kill()
        {
            var k = new ProcessStartInfo();
            k.FileName = "taskkill.exe";
            k.CreateNoWindow = true;
            k.UseShellExecute = false;
            // /T also ends child processes and /F forces termination. The same start info is then
            // reused for a second taskkill aimed at the backup helper, and only the first taskkill
            // is waited on, for up to ten seconds.
            k.Arguments = string.Format("/IM {0} /T /F" , exeName);
            using (var kill = Process.Start(k))
            {
                k.Arguments = "/IM AppleMobileBackup.exe /T /F";
                Process.Start(k).Dispose();
                kill.WaitForExit(10000);
            }

        }
    }
}
