using System;

namespace Dalnolin.Utils {
    /// <summary>
    /// Whole seconds since the Unix epoch in UTC. Inside Dalnolin.Utils this name hides
    /// UnityEngine.Time.
    /// </summary>
    public class Time {
        public static long Now() {
            return (long)Math.Truncate(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }
    }
}
