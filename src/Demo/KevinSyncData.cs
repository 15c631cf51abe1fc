namespace Syvidor.Demo
{
    /// <summary>
    /// KevinAnimator's nose sync table, 20 entries per second.
    /// </summary>
    public static class KevinSyncData
    {
        public static float[] syncdata = { };
    }
}
