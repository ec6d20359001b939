namespace Fenleno.Network
{
    /// <summary>
    /// Layout of a binary package: the header, then the body.
    /// </summary>
    public static class NetPackageSegment
    {
        /// <summary>
        /// 4 magic bytes, int sequence, long checksum, short encrypt count, int body length.
        /// </summary>
        public const int HEADER_LENGTH = 4 + 4 + 8 + 2 + 4;
    }
}
