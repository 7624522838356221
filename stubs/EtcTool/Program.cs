// Plain stand-in for EtcTool and pngquant (stubs/pngquant builds this same file), not the real ETC
// encoder or quantizer: it copies the source file unchanged to the path after -output (EtcTool) or
// --output (pngquant). Usage: <tool> [options] -output|--output <dst> <src>. Errors go to stderr.
using System;
using System.IO;
using System.Linq;

namespace EtcTool
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string tool = AppDomain.CurrentDomain.FriendlyName;
            try
            {
                int o = Array.FindIndex(args, a => a == "-output" || a == "--output");
                if (o < 0 || o + 2 >= args.Length)
                    throw new ArgumentException("usage: " + tool + " [options] -output|--output <dst> <src>");
                string dst = args[o + 1], src = args.Last();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dst)));
                File.Copy(src, dst, true);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(tool + " stand-in: " + e.Message);
                return 1;
            }
        }
    }
}
