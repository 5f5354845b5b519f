using System.IO;
using System.Reflection;
using gunmod;
using Xunit;

// The mod and the stand-in keep their state in statics, as the game does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace gunmod.Tests
{
    /// <summary>Writes the settings file where riflegun.getint reads it: two folders above the mod's DLL.</summary>
    static class Settings
    {
        static string File => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(riflegun).Assembly.Location), "..", "..", "Config", "Settings.ini"));

        public static void Write(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            System.IO.File.WriteAllText(File, text);
        }

        public static void Remove()
        {
            System.IO.File.Delete(File);
        }

        public static T Private<T>(string field)
        {
            return (T)typeof(riflegun).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }
    }
}
