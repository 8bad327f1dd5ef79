using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Tests
{
    internal static class TestSetup
    {
        /// <summary>Points the user's local data folder at a fresh folder for this run.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var folder = Path.Combine(Path.GetTempPath(), "obvivik-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }
    }
}
