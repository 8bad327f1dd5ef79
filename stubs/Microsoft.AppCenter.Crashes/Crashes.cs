/*
 * Stand-in for Microsoft.AppCenter.Crashes (a crash-reporting service): a tracked error is
 * written to standard error with its properties instead of being sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : string.Join(", ", properties.Select(x => $"{x.Key}={x.Value}"));
            Console.Error.WriteLine($"[crash report] {exception.GetType().FullName}: {exception.Message} ({details})");
        }
    }
}
