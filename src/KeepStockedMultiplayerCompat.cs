/*
 * Registers ApplySettingsById as a multiplayer sync method when the Multiplayer API is present.
 * ApplySettings is routed through it during a session. Outside a session, or without the API, the
 * call reports not handled, so the change applies locally.
 */
using Multiplayer.API;

namespace KeepStocked
{
    public static class KeepStockedMultiplayerCompat
    {
        private static bool initialized;
        private static bool isEnabled;
        private static ISyncMethod applySettingsSyncMethod;

        public static void Initialize()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            if (!MP.enabled)
            {
                return;
            }

            isEnabled = true;
            // A synced call with any null argument is cancelled instead of run;
            // SetContext(CurrentMap) sends the current map along with the call.
            applySettingsSyncMethod = MP.RegisterSyncMethod(typeof(KeepStockedActions), nameof(KeepStockedActions.ApplySettingsById)).CancelIfAnyArgNull().SetContext(SyncContext.CurrentMap);
        }

        public static bool Active => isEnabled;

        public static bool TrySyncApplySettings(string targetLoadId, bool enabled, string serializedEntries)
        {
            if (!isEnabled || applySettingsSyncMethod == null || !MP.IsInMultiplayer)
            {
                return false;
            }

            // The null is the instance argument, as the method is static; the result tells
            // ApplySettings whether to skip local application.
            return applySettingsSyncMethod.DoSync(null, targetLoadId, enabled, serializedEntries);
        }
    }
}
