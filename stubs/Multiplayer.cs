// Stand-in of the multiplayer add-on's API. Off unless a caller sets MP.enabled (the add-on is
// loaded) and MP.IsInMultiplayer (a session runs). A synced call runs the registered method at
// once by reflection, as every client would run it; there is no network.
using System;
using System.Reflection;

namespace Multiplayer.API
{
    public enum SyncContext { None, CurrentMap }

    public interface ISyncMethod
    {
        ISyncMethod CancelIfAnyArgNull();

        ISyncMethod SetContext(SyncContext context);

        bool DoSync(object target, params object[] arguments);
    }

    public static class MP
    {
        public static bool enabled;
        public static bool IsInMultiplayer;

        public static ISyncMethod RegisterSyncMethod(Type type, string methodName) => new SyncMethod(type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance));

        private sealed class SyncMethod : ISyncMethod
        {
            private readonly MethodInfo method;
            private bool cancelIfAnyArgNull;

            public SyncMethod(MethodInfo method) => this.method = method;

            public ISyncMethod CancelIfAnyArgNull()
            {
                cancelIfAnyArgNull = true;
                return this;
            }

            public ISyncMethod SetContext(SyncContext context) => this;

            public bool DoSync(object target, params object[] arguments)
            {
                if (!IsInMultiplayer)
                {
                    return false;
                }

                if (!cancelIfAnyArgNull || Array.IndexOf(arguments, null) < 0)
                {
                    method.Invoke(target, arguments);
                }

                return true;
            }
        }
    }
}
