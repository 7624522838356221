// Plain stand-in for EtcTool, not the real ETC encoder: it copies the source file unchanged to
// the path after -output. Usage: EtcTool [options] -output <dst> <src>. Errors go to stderr.
using System;
using System.IO;

namespace EtcTool
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                int o = Array.IndexOf(args, "-output");
                if (o < 0 || o + 2 >= args.Length)
                    throw new ArgumentException("usage: EtcTool [options] -output <dst> <src>");
                string dst = args[o + 1], src = args[args.Length - 1];
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dst)));
                File.Copy(src, dst, true);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("EtcTool stand-in: " + e.Message);
                return 1;
            }
        }
    }
}
