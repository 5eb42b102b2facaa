// Stand-in for Windows' taskkill.exe: "taskkill /IM image [/T] [/F]" ends every process that
// runs that image. A Mono program shows as mono with the image in its command line, so the
// first two words of each command line (/proc/<pid>/cmdline) are compared with the image.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace jp.co.belnoria.stubs
{
    static class TaskKill
    {
        static int Main(string[] args)
        {
            int i = Array.FindIndex(args, a => a.Equals("/IM", StringComparison.OrdinalIgnoreCase));
            if (i < 0 || i + 1 >= args.Length)
            {
                Console.Error.WriteLine("ERROR: taskkill /IM image [/T] [/F]");
                return 1;
            }
            string image = args[i + 1];
            int self = Process.GetCurrentProcess().Id;
            int killed = 0;
            foreach (var p in Process.GetProcesses())
            {
                string[] cmd;
                try { cmd = File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0'); }
                catch (Exception) { continue; }
                if (p.Id != self && cmd.Take(2).Any(c => Path.GetFileName(c).Equals(image, StringComparison.OrdinalIgnoreCase)))
                {
                    p.Kill();
                    killed++;
                }
            }
            if (killed == 0)
            {
                Console.Error.WriteLine("ERROR: The process \"{0}\" not found.", image);
                return 128;
            }
            return 0;
        }
    }
}
