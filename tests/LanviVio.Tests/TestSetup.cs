using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanviVio.Tests
{
    static class TestSetup
    {
        /// <summary>Every test run keeps the app's preferences in a fresh folder of its own.</summary>
        [ModuleInitializer]
        internal static void FreshDataFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "lanvivio-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LANVIVIO_DATA", dir);
        }
    }
}
