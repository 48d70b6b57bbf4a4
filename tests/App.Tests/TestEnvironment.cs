using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// Keeps the tests' registry and files apart from the user's: Mono keeps the registry under
    /// the home folder, and the tests point it and the application-data folder at their own.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "App.Tests." + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Home);
            // The recovery save goes to the application-data folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
            Type keyHandler = typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler");
            keyHandler.GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Path.Combine(Home, ".mono/registry"));
        }

        /// <summary>
        /// Runs the static constructor before anything reads the registry.
        /// </summary>
        public static void Touch()
        {
        }
    }
}
