/*
 * Holds a mutable integer x/y pair, set by the constructor and changeable afterwards through its
 * public properties.
 */
using System.Collections.Concurrent;

namespace WpfApp1
{
    /// <summary>
    /// An x/y offset pair.
    /// </summary>
    public class Config
    {
        public Config(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        public int x { get; set; }

        public int y { get; set; }
    }
}
