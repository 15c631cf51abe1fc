namespace Syvidor.Demo
{
    /// <summary>
    /// MCPelvisAnimator's mouth sync table, 20 entries per second.
    /// </summary>
    public static class MCPelvisSyncdata
    {
        public static float[] syncdata = { };
    }
}
