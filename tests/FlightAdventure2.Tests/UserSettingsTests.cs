using Microsoft.Xna.Framework;
using Xunit;

namespace FlightAdventure2.Tests
{
    public class UserSettingsTests
    {
        [Fact]
        public void SettingsSavedToStorageAreReadBackByTheNextGame()
        {
            GuideInteraction guide = TestStorage.SignedInGuide();
            Assert.True(guide.readyToSave);

            UserSettings saved = new UserSettings();
            saved.headPosition = new Vector3(4.0f, 0.7f, 0.1f);
            saved.planeStartPosition = PlaneStartPositions.hangar1;
            saved.instrumentDisplay = InstrumentDisplay.Large;
            saved.stickLayout = StickLayout.RightFlyer;
            saved.InvertYElevator = true;
            saved.volumeMusic = 0.2f;
            saved.music = musicTitles.Track2;
            saved.SaveSettings(guide);
            try
            {
                UserSettings loaded = new UserSettings();
                Assert.True(loaded.LoadSettings(TestStorage.SignedInGuide()));
                Assert.Equal(saved.headPosition, loaded.headPosition);
                Assert.Equal(PlaneStartPositions.hangar1, loaded.planeStartPosition);
                Assert.Equal(InstrumentDisplay.Large, loaded.instrumentDisplay);
                Assert.Equal(StickLayout.RightFlyer, loaded.stickLayout);
                Assert.True(loaded.InvertYElevator);
                Assert.Equal(0.2f, loaded.volumeMusic);
                Assert.Equal(musicTitles.Track2, loaded.music);
            }
            finally
            {
                TestStorage.DeleteSettings();
            }
        }
    }
}
