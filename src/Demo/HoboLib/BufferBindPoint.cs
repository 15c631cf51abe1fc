namespace Syvidor.Demo.HoboLib
{
    /// <summary>
    /// Storage buffer binding points of the scene's per-object data. Slots 0 to 5 are taken by the
    /// mesh buffers that ObjLoader creates.
    /// </summary>
    public static class BufferBindPoint
    {
        public const int ObjectBlock = 6;
        public const int ObjectMatrixBlock = 7;
        public const int ObjectMatrixBlock2 = 8;
        public const int ObjectMatrixBlock3 = 9;
    }
}
