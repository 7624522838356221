namespace WpfApp1
{
    /// <summary>
    /// The 52-byte header of a .map file: width, height, a 16-byte title, an 8-byte update time,
    /// 23 reserved bytes from byte 28 (the first is the version) and one flag byte.
    /// </summary>
    public struct MapHeaderInfo
    {
        public ushort Width;

        public ushort Height;

        public char[] Title;

        public char[] UpdateTime;

        public char[] Reserved;

        public char Flag;
    }
}
