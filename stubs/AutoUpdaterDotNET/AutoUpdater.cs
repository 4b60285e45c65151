// Stand-in for AutoUpdater.NET. The update server is not reached: Start reads no app cast and offers no
// update, so the program simply goes on with the version it runs.
namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        /// <summary>Whether the update prompt would offer "remind me later"; no prompt is shown.</summary>
        public static bool LetUserSelectRemindLater = true;

        public static void Start(string appCast)
        {
        }
    }
}
