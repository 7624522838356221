// Plain stand-in for pngquant, not the real quantizer: it copies the source file unchanged to
// the path after --output. Usage: pngquant [options] --output <dst> <src>. Errors go to stderr.
using System;
using System.IO;

namespace pngquant
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                int o = Array.IndexOf(args, "--output");
                if (o < 0 || o + 2 >= args.Length)
                    throw new ArgumentException("usage: pngquant [options] --output <dst> <src>");
                string dst = args[o + 1], src = args[args.Length - 1];
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dst)));
                File.Copy(src, dst, true);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("pngquant stand-in: " + e.Message);
                return 1;
            }
        }
    }
}
