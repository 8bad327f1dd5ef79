/*
 * Writes exceptions to the console and reports them to App Center Crashes as handled errors. Each
 * report carries the caller's file, member and line, which the caller-info attributes fill in at
 * each call site. It also carries an optional message and a level of warning or error. Warning and
 * Error differ only in that level value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Crashes;

namespace ObviVik.Controls.Errors
{
    public static class ErrorTracker
    {
        public static void Warning(
          Exception ex,
          string message = null,
          [CallerFilePath] string file = null,
          [CallerMemberName] string member = null,
          [CallerLineNumber] int line = 0)
        {
            if (message != null)
                Console.WriteLine(message);
            Console.WriteLine(ex);
            // Keys come from nameof, so they are the parameter names file, member, line and
            // message. A null message is sent as an empty string, while file and member are sent
            // as they were given.
            Dictionary<string, string> properties = new Dictionary<string, string>()
      {
        {
          nameof (file),
          file
        },
        {
          nameof (member),
          member
        },
        {
          nameof (line),
          line.ToString()
        },
        {
          nameof (message),
          message ?? string.Empty
        },
        {
          "level",
          "warning"
        }
      };
            // TrackError records a handled error report, so the app keeps running after logging.
            Crashes.TrackError(ex, properties);
        }

        public static void Error(
          Exception ex,
          string message = null,
          [CallerFilePath] string file = null,
          [CallerMemberName] string member = null,
          [CallerLineNumber] int line = 0)
        {
            if (message != null)
                Console.WriteLine(message);
            Console.WriteLine(ex);
            // Same properties as in Warning, except that level is "error".
            Dictionary<string, string> properties = new Dictionary<string, string>()
      {
        {
          nameof (file),
          file
        },
        {
          nameof (member),
          member
        },
        {
          nameof (line),
          line.ToString()
        },
        {
          nameof (message),
          message ?? string.Empty
        },
        {
          "level",
          "error"
        }
      };
            Crashes.TrackError(ex, properties);
        }
    }
}
