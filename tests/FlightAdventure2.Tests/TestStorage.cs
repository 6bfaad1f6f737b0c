using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace FlightAdventure2.Tests
{
    static class TestStorage
    {
        /// <summary>
        /// The storage stand-in keeps its containers under the user's local application data; the
        /// tests point that at a folder of their own before anything is saved.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "FlightAdventure2.Tests." + Environment.ProcessId);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        /// <summary>The settings file the game saves for pad one's profile.</summary>
        public static string SettingsFile
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "SavedGames", "FlightAdventure2", "UserSettings"); }
        }

        /// <summary>Removes saved settings, so that the next game starts with the defaults.</summary>
        public static void DeleteSettings()
        {
            if (File.Exists(SettingsFile))
                File.Delete(SettingsFile);
        }

        /// <summary>A GuideInteraction for pad one's profile with the storage device chosen, as after the start screen.</summary>
        public static GuideInteraction SignedInGuide()
        {
            GuideInteraction guide = new GuideInteraction();
            guide.validPlayerIndex = true;
            guide.gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One];
            guide.EnsureDeviceSelected(null);
            guide.Update();
            return guide;
        }
    }
}
