// Stand-in for Plugin.Permissions and Plugin.CurrentActivity: the permission answers the activity forwards, and the current activity.
using System;
using System.Collections.Generic;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        private readonly Dictionary<string, bool> erteilt = new Dictionary<string, bool>();

        /// <summary>Records the answers; a grant result of 0 (Android's Permission.Granted) grants the permission.</summary>
        public void OnRequestPermissionsResult<TPermission>(int requestCode, string[] permissions, TPermission[] grantResults)
            where TPermission : struct, IConvertible
        {
            lock (erteilt)
            {
                for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
                    erteilt[permissions[i]] = Convert.ToInt32(grantResults[i]) == 0;
            }
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        object Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            public object Activity { get; set; }
        }
    }
}
