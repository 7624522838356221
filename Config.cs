using System.Collections.Concurrent;

namespace WpfApp1
{
    /// <summary>
    /// An x/y offset pair. The constructor sets x from a and y from n.
    /// </summary>
    public class Config
    {
        public Config(int a, int n)
        {
            x = a;
            y = n;
        }
        public int x { get; set; }

        public int y { get; set; }
    }
}
