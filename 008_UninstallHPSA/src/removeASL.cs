using InstallHPSA;

namespace UninstallHPSA
{
    /// <summary>
    /// Clears what HP Active Support left: start-up entries and shortcuts.
    /// </summary>
    internal static class removeASL
    {
        internal static void deleteRunOnceKeys()
        {
            UninstallTasks.DeleteRunValues("RunOnce", UninstallSettings.progFilesPath + "\\MellaDor\\HP Active Support");
        }

        internal static void deleteShortCuts()
        {
            UninstallTasks.DeleteShortcuts("HP Active Support");
        }
    }
}
