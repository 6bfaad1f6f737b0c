/*
 * Holds the player's game settings and the navigation state of the racing and settings menus, and
 * saves and loads part of those settings through an XNA storage container. LoadSettings and
 * SaveSettings first check the readiness flags of a GuideInteraction. They then open the container
 * synchronously and hand a BinaryReader or BinaryWriter to ReadSettingsFromFile or
 * WriteSettingsToFile, which must walk the fields in the same order. Failures become guide
 * messages rather than exceptions that reach the caller. The Get methods turn values into display
 * text, the SetNext methods cycle enum settings, and the Next...Option methods move a wrapping
 * selection index within one menu page.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using FlightAdventure2.Properties;

namespace FlightAdventure2
{
    public class UserSettings
    {
        /// <summary>
        /// Stored as an Int32 in the settings file, and read back with a plain cast, so any stored
        /// integer becomes a value here, including one with no named member.
        /// </summary>
        public Languages currentLanguage;
        public bool hideOnScreenInstructions = false;
        /// <summary>
        /// All three components are part of the saved record; originalHeadPosition starts from the
        /// same numbers and is not saved.
        /// </summary>
        public Vector3 headPosition = new Vector3(4.2f, 0.68f, 0);
        public PlaneStartPositions planeStartPosition = PlaneStartPositions.rw15;
        public InstrumentDisplay instrumentDisplay = InstrumentDisplay.Medium;
        public bool rumbleEnabled = false;
        public StickLayout stickLayout;
        public bool InvertYElevator = false;
        public bool InvertYView = false;
        public float planeVisibility = 1.0f;
        /// <summary>
        /// Works as an on/off switch: exactly 0 means off and any other value means on.
        /// SetFreeFlightVaDamageStatus writes only 1 or 0, but a value read from file is kept as
        /// read.
        /// </summary>
        private float freeFlightVaDamage = 1.0f;
        /// <summary>
        /// The saved record holds only the X component, so after a load Y is whatever this object
        /// already had.
        /// </summary>
        public Vector2 sunPosition = new Vector2(-0.47f, -1.518f);
        public float volumeFX = 0.5f;
        public float volumeMusic = 0.5f;
        public musicTitles music = musicTitles.Track1;
        /// <summary>
        /// ghostEnabled, ghostSolid and raceTrackID are not part of the saved record and start from
        /// these defaults each time.
        /// </summary>
        public bool ghostEnabled = true;
        public bool ghostSolid = true;
        public int raceTrackID = 0;
        public bool swapPowerControls;

        // Restore values for position and sun (hardcoded so that cannot be changed)
        public Vector3 originalHeadPosition = new Vector3(4.2f, 0.68f, 0);
        public Vector2 originalSunPosition = new Vector2(-0.47f, -1.518f);
        public Vector3 restoreHeadPosition;
        public Vector2 restoreSunPosition;
        
        // Racing Menu Items
        public bool racingMenuActive = false;
        /// <summary>
        /// Each menu page pairs an Active flag with a selection index. The private Entries field is
        /// used as the row count, and the matching Next...Option method keeps the index in 0 to
        /// Entries - 1; for example, racingMenuEntries of 2 allows indices 0 and 1.
        /// </summary>
        public int racingMenuSelectionIndex = 0;
        private int racingMenuEntries = 2; // 0-indexed
        public bool racingMenuGhostActive = false;
        public int racingMenuGhostSelectionIndex = 0;
        private int racingMenuGhostEntries = 3; // 0-indexed
        public bool racingMenuTrackActive = false;
        public int racingMenuTrackSelectionIndex = 0;
        private int racingMenuTrackEntries = 5; // 0-indexed
        public bool racingMenuEndActive = false;
        public int racingMenuEndSelectionIndex = 0;
        private int racingMenuEndEntries = 4; // 0-indexed

        // Setting Menu Items
        public bool settingsMenuActive = false;
        public int settingsMenuSelectionIndex = 0;
        private int settingsMenuEntries = 7; // 0-indexed
        public bool settingsMenuOptionsActive = false;
        public int settingsMenuOptionsSelectionIndex = 0;
        private int settingsMenuOptionsEntries = 7; // 0-indexed
        public bool settingsMenuPlaneSectionActive = false;
        public int settingsMenuPlaneSectionIndex = 0;
        private int settingsMenuPlaneSectionEntries = 5; // 0-indexed
        public bool setControllerLayout = false;
        public int setControllerLayoutIndex = 0;
        private int setControllerLayoutEntries = 3; //0-indexed
        public bool settingsMenuGraphicsSectionActive = false;
        public int settingsMenuGraphicsSectionIndex = 0;
        private int settingsMenuGraphicsSectionEntries = 4; // 0-indexed
        public bool settingsMenuSoundSectionActive = false;
        public int settingsMenuSoundSectionIndex = 0;
        private int settingsMenuSoundSectionEntries = 3; // 0-indexed
        public bool settingsMenuMultiplayerActive = false;
        public int settingsMenuMultiplayerIndex = 0;
        private int settingsMenuMultiplayerEntries = 2; // 0-indexed

        /// <summary>
        /// Flags for the sub-screens that adjust one value at a time; ResetMenuPages clears each of
        /// them.
        /// </summary>
        public bool setHeadPositionActive = false;
        public bool setPlaneVisibility=false;
        public bool setStartPosition = false;
        public bool setSunPosition = false;
        public bool setVolumeFX = false;
        public bool setVolumeMusic = false;
        public bool pauseForMenu = false;

        /// <summary>
        /// Gamertag of the last signed-in gamer seen by SaveSettings. Returning it to empty marks a
        /// sign-out and lets the save warning be shown again.
        /// </summary>
        public string lastValidGamer = string.Empty;

        public UserSettings()
        {
            
        }

        public void Init()
        {
            
        }

        /// <summary>
        /// Closes the menu pages by clearing their Active flags and the value-edit flags. Selection
        /// indices are left alone, so a page reopens on its last row. settingsMenuOptionsActive,
        /// settingsMenuMultiplayerActive and pauseForMenu are not changed here.
        /// </summary>
        public void ResetMenuPages()
        {
            this.racingMenuActive = false;
            this.racingMenuGhostActive = false;
            this.racingMenuTrackActive = false;
            this.racingMenuEndActive = false;
            this.settingsMenuActive = false;
            this.settingsMenuPlaneSectionActive = false;
            this.setControllerLayout = false;
            this.settingsMenuGraphicsSectionActive = false;
            this.settingsMenuSoundSectionActive = false;
            this.setHeadPositionActive = false;
            this.setPlaneVisibility = false;
            this.setStartPosition = false;
            this.setSunPosition = false;
            this.setVolumeFX = false;
            this.setVolumeMusic = false; 
        }

        /// <summary>
        /// Returns true only when the settings file exists and every field was read. When
        /// readyToLoad is false it returns false without a message. A disconnected device, any
        /// exception while opening or reading, or a partial read queues an error message on the
        /// guide. A missing file also returns false but posts no message, so the current values
        /// stay in place.
        /// </summary>
        public bool LoadSettings(GuideInteraction guideInteraction)
        {
            bool success = false;
            if (guideInteraction.readyToLoad)
            {

                // The device may have been removed since it was chosen, so it is checked again
                // before the blocking open.
                if (guideInteraction.storageDevice.IsConnected)
                {
                    // Must match the file name that SaveSettings writes; the container itself is
                    // named by guideInteraction.storageName.
                    string xmlFilename = "UserSettings";

                    // Attempt to obtain the storage container for the game.
                    try
                    {
                        // The container is opened synchronously: the thread blocks on the wait
                        // handle until the device finishes, and EndOpenContainer then collects the
                        // result.
                        IAsyncResult async = guideInteraction.storageDevice.BeginOpenContainer(guideInteraction.storageName, null, null);
                        async.AsyncWaitHandle.WaitOne();

                        StorageContainer container = guideInteraction.storageDevice.EndOpenContainer(async);

                        // The wait handle is closed only after EndOpenContainer has consumed the
                        // async result.
                        async.AsyncWaitHandle.Close();


                        // Check to see whether the save exists.
                        if (container.FileExists(xmlFilename))
                        {
                            // Open the file.
                            Stream stream = container.OpenFile(xmlFilename, FileMode.Open);

                            // Read the file.
                            BinaryReader reader = new BinaryReader(stream);

                            // Fields read before a failure keep their new values, so a short or
                            // damaged file can leave a mix of loaded and earlier settings.
                            success = this.ReadSettingsFromFile(ref reader);

                            // A failed read reports the same storage message as a failed open, so
                            // the player sees one kind of error for both.
                            if (!success)
                            {
                                guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Strings.LoadingSettings, Strings.EnsureStorageConnected, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error));
                                
                            }

                            stream.Close();
                        }

                        container.Dispose();
                    }
                    catch
                    {
                        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Strings.LoadingSettings, Strings.EnsureStorageConnected, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error));
                    }
                }
                else
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Strings.LoadingSettings, Strings.EnsureStorageConnected, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error));
                }
            }
            return success;
        }


        /// <summary>
        /// Saves when the guide reports storage as ready; otherwise it shows a warning once until
        /// the sign-in state changes. The gamertag check comes first to detect a sign-out. When no
        /// gamer is present but one was recorded, the warning flag is cleared so that the next
        /// unsaved call can warn again.
        /// </summary>
        public void SaveSettings(GuideInteraction guideInteraction)
        {
            if (guideInteraction.gamer != null)
            {
                lastValidGamer = guideInteraction.gamer.Gamertag;
            }
            else
            {
                if (lastValidGamer != string.Empty)
                {
                    guideInteraction.saveSettingsWarningDisplayed = false;
                    lastValidGamer = string.Empty; 
                }
            }

            // readyToSave gates the write. When it is false, the else branch explains why,
            // checking sign-in before the device.
            if (guideInteraction.readyToSave)
            {
                if (guideInteraction.storageDevice.IsConnected)
                {
                    
                    string xmlFilename = "UserSettings";

                    // Attempt to obtain the storage container for the game.
                    try
                    {
                        IAsyncResult async = guideInteraction.storageDevice.BeginOpenContainer(guideInteraction.storageName, null, null);
                        async.AsyncWaitHandle.WaitOne();

                        StorageContainer container = guideInteraction.storageDevice.EndOpenContainer(async);

                        async.AsyncWaitHandle.Close();

                        // Open the file, creating it if necessary.
                        Stream stream = container.CreateFile(xmlFilename);

                        // Write the settings to the stream.
                        BinaryWriter writer = new BinaryWriter(stream);
                        
                        bool success;

                        // The record goes into a file made by CreateFile, so every save writes all
                        // the stored fields again.
                        success = this.WriteSettingsToFile(ref writer);
                        
                        // The stream and container are released before the result is reported, so
                        // the error message is queued after the file is let go.
                        stream.Close();

                        container.Dispose();

                        if (!success)
                        {
                            guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Strings.SavingSettings, Strings.EnsureStorageConnected, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error));
                        }

                        
                    }
                    catch
                    {
                        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Strings.SavingSettings, Strings.EnsureStorageConnected, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error));
                        
                    }
                }
                else
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Strings.SavingSettings, Strings.EnsureStorageConnected, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error));
                }
            }
            else
            {
                // Sign-in is tested before the device, so a player with neither sees only the
                // sign-in warning. saveSettingsWarningDisplayed stops either warning from
                // repeating on every save call.
                if (!guideInteraction.validSignIn)
                {
                    if (!guideInteraction.saveSettingsWarningDisplayed)
                    {
                        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Strings.SavingSettings, "Please sign in if you want your settings to be saved.", Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Warning));
                        guideInteraction.saveSettingsWarningDisplayed = true;
                    }
                }
                else if (!guideInteraction.validDevice)
                {
                    if (!guideInteraction.saveSettingsWarningDisplayed)
                    {
                        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Strings.SavingSettings, "Please select a storage device if you want your settings to be saved.", Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Warning));
                        guideInteraction.saveSettingsWarningDisplayed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the fixed record written by WriteSettingsToFile in exactly the same order: enums
        /// as four-byte Int32, bools as one byte and floats as four bytes. Adding, removing or
        /// moving a field needs the same change in both methods, or older files will be read into
        /// the wrong fields. Any exception, such as reading past the end of the stream, makes it
        /// return false.
        /// </summary>
        public bool ReadSettingsFromFile(ref BinaryReader reader)
        {
            bool failed = false;

            try
            {                
                currentLanguage = (Languages)reader.ReadInt32();                
                hideOnScreenInstructions = reader.ReadBoolean();
                headPosition.X = reader.ReadSingle();
                headPosition.Y = reader.ReadSingle();
                headPosition.Z = reader.ReadSingle();
                planeStartPosition = (PlaneStartPositions)reader.ReadInt32();
                instrumentDisplay = (InstrumentDisplay)reader.ReadInt32();                
                rumbleEnabled = reader.ReadBoolean();
                stickLayout = (StickLayout)reader.ReadInt32();
                InvertYElevator = reader.ReadBoolean();
                InvertYView = reader.ReadBoolean();
                planeVisibility = reader.ReadSingle();                                
                sunPosition.X = reader.ReadSingle();
                freeFlightVaDamage = reader.ReadSingle();
                this.swapPowerControls = reader.ReadBoolean();
                volumeFX = reader.ReadSingle();
                volumeMusic = reader.ReadSingle();
                music = (musicTitles)reader.ReadInt32();
            }
            catch 
            {
                failed = true;
            }

            return !failed;
        }

        /// <summary>
        /// Writes the settings record in the order ReadSettingsFromFile expects. If the writer
        /// throws, it returns false, and whatever was already written stays in the stream.
        /// </summary>
        private bool WriteSettingsToFile(ref BinaryWriter writer)
        {
            bool failed = false;

            try
            {
                writer.Write(((Int32)currentLanguage));
                writer.Write(hideOnScreenInstructions);
                writer.Write(headPosition.X);
                writer.Write(headPosition.Y);
                writer.Write(headPosition.Z);
                writer.Write(((Int32)planeStartPosition));
                writer.Write(((Int32)instrumentDisplay));
                writer.Write(rumbleEnabled);
                writer.Write(((Int32)stickLayout));
                writer.Write(InvertYElevator);
                writer.Write(InvertYView);
                writer.Write(planeVisibility);                                
                writer.Write(sunPosition.X);
                writer.Write(freeFlightVaDamage);
                writer.Write(this.swapPowerControls);
                writer.Write(volumeFX);
                writer.Write(volumeMusic);
                writer.Write((Int32)music);
            }
            catch (Exception)
            {
                failed = true;
            }

            return !failed;
        }

        #region LocalStrings 


        /// <summary>
        /// Any layout other than LeftFlyer gets the right-stick text.
        /// </summary>
        public string GetStickLayout()
        {
            if (stickLayout == StickLayout.LeftFlyer)
                return "Fly with left stick";
            else
                return "Fly with right stick";
        }

        public string GetInvertYElevator()
        {
            if (this.InvertYElevator)
                return "ON";
            else
                return "OFF";
        }

        public string GetInvertYView()
        {
            if (this.InvertYView)
                return "ON";
            else
                return "OFF";
        }
        
        public string GetGhostSolidStatus()
        {
            if (ghostSolid)
                return "ON";
            else
                return "OFF";
        }

        public string GetRumbleStatus()
        {
            if (rumbleEnabled)
                return "ON";
            else
                return "OFF";
        }

        /// <summary>
        /// Reports the opposite of hideOnScreenInstructions, because the text answers whether
        /// instructions are shown.
        /// </summary>
        public string GetShowInstructionsStatus()
        {
            if (hideOnScreenInstructions)
                return "OFF";
            else
                return "ON";
        }

        /// <summary>
        /// Only an exact 0 counts as OFF; any other stored value, including one other than 1 loaded
        /// from file, shows ON.
        /// </summary>
        public string GetFreeFlightVaDamageStatus()
        {
            if (this.freeFlightVaDamage == 0.0f)
                return "OFF";
            else
                return "ON";
        }

        /// <summary>
        /// Uses the same zero test as GetFreeFlightVaDamageStatus, so the text and the bool always
        /// agree.
        /// </summary>
        public bool IsFreeFlightVaDamageStatusON()
        {
            if (this.freeFlightVaDamage == 0.0f)
                return false;
            else
                return true;
        }

        public void SetFreeFlightVaDamageStatus(bool on)
        {
            if (on)
                this.freeFlightVaDamage = 1.0f;
            else
                this.freeFlightVaDamage = 0.0f;
        }

        /// <summary>
        /// Each result begins with a space; a value with no matching case returns an empty string.
        /// </summary>
        public string GetInstrumentDisplay()
        {
            string displayStr = "";
            switch (this.instrumentDisplay)
            {
                case InstrumentDisplay.Large:
                    displayStr = " " + Strings.Large;
                    break;
                case InstrumentDisplay.Medium:
                    displayStr = " " + Strings.Medium;
                    break;
                case InstrumentDisplay.Small:
                    displayStr = " " + Strings.Small;
                    break;
                case InstrumentDisplay.None:
                    displayStr = " " + Strings.None;
                    break;
            }
            return displayStr;
        }

        /// <summary>
        /// Adds one to the enum number and wraps from None back to Large. This steps through the
        /// members in order only if those from Large to None have consecutive numbers, with None
        /// last.
        /// </summary>
        public void SetNextInstrumentDisplay()
        {
            if (this.instrumentDisplay == InstrumentDisplay.None)
                this.instrumentDisplay = InstrumentDisplay.Large;
            else
                this.instrumentDisplay = (InstrumentDisplay)((int)(this.instrumentDisplay) + 1);
        }

        /// <summary>
        /// Unlike the other Get methods, these names are literal text rather than Strings
        /// resources. Each begins with a space, and an unmatched value gives an empty string.
        /// </summary>
        public string GetPlaneStartPosition()
        {
            string posStr = "";
            switch (this.planeStartPosition)
            {
                case PlaneStartPositions.hangar3:
                    posStr = " Forest Hangar";
                    break;
                case PlaneStartPositions.dirt:
                    posStr = " Dirt runway";
                    break;
                case PlaneStartPositions.hangar1:
                    posStr = " Hangar A";
                    break;
                case PlaneStartPositions.hangar2:
                    posStr = " Hangar B";
                    break;
                case PlaneStartPositions.rw15:
                    posStr = " Runway 15";
                    break;
                case PlaneStartPositions.rw33:
                    posStr = " Runway 33";
                    break;
                    
                case PlaneStartPositions.ElephantCup:
                    posStr = " Elephant valley";
                    break;
                case PlaneStartPositions.WestCoast:
                    posStr = " South West Drop";
                    break;
                
                
            }
            return posStr;
        }

        /// <summary>
        /// Adds one to the enum number and wraps from WestCoast back to rw15, so the cycle covers,
        /// in numeric order, the members numbered from rw15 up to WestCoast.
        /// </summary>
        public void SetNextPlaneStartPosition()
        {
            if (this.planeStartPosition == PlaneStartPositions.WestCoast)
                this.planeStartPosition = PlaneStartPositions.rw15;
            else
                this.planeStartPosition = (PlaneStartPositions)((int)(this.planeStartPosition) + 1);
        }


        public string GetMusicTitle()
        {
            string musicStr = "";
            switch (this.music)
            {
                case musicTitles.Off:
                    musicStr = " " + Strings.OFF;
                    break;
                case musicTitles.Track1:
                    musicStr = " " + Strings.Track1;
                    break;
                case musicTitles.Track2:
                    musicStr = " " + Strings.Track2;
                    break;
            }
            return musicStr;
        }

        /// <summary>
        /// Off goes to Track1. Any other value whose number is below 2 goes up by one, and a number
        /// of 2 or more wraps to Off. Off is tested first, so its own number does not affect the
        /// cycle.
        /// </summary>
        public void SetNextMusicTitle()
        {
            if (this.music == musicTitles.Off)
                this.music = musicTitles.Track1;
            else if((int)this.music < 2)
                this.music = (musicTitles)music + 1;
            else
                this.music = musicTitles.Off;
            
        }


        /// <summary>
        /// Only English and German have display text; any other value returns an empty string.
        /// </summary>
        public string GetLanguage()
        {
            string strLanguage = "";
            switch (this.currentLanguage)
            {
                case Languages.English:
                    strLanguage = " English";
                    break;
                case Languages.German:
                    strLanguage = " Deutsch";
                    break;
            }
            return strLanguage;
        }


        /// <summary>
        /// RightFlyer wraps to LeftFlyer; every other layout has its number increased by one.
        /// </summary>
        public void SetNextStickLayout()
        {
            if (this.stickLayout == StickLayout.RightFlyer)
                this.stickLayout = StickLayout.LeftFlyer;
            else
                this.stickLayout = (StickLayout)((int)(this.stickLayout) + 1);
        }
             

        /// <summary>
        /// English moves to German; every other value has its number increased by one.
        /// </summary>
        public void SetNextLanguage()
        {
            if (this.currentLanguage == Languages.English)
                this.currentLanguage = Languages.German;
            else
                this.currentLanguage = (Languages)((int)this.currentLanguage) + 1;
        }

        public string GetSwapPowerControlsStatus()
        {
            if (this.swapPowerControls)
                return "ON";
            else
                return "OFF";
        }

        #endregion



        #region MenuMovement

        /// <summary>
        /// Moves the main settings selection one row and wraps at both ends. With
        /// settingsMenuEntries at 7, going forward from 6 gives 7, which resets to 0, and going
        /// back from 0 gives -1, which becomes 6. The methods below use the same scheme with their
        /// own entry counts.
        /// </summary>
        public void NextMainMenuOption(bool forward)
        {
            if (forward)
                this.settingsMenuSelectionIndex++;
            else
            this.settingsMenuSelectionIndex--;
            if(this.settingsMenuSelectionIndex >= this.settingsMenuEntries) this.settingsMenuSelectionIndex = 0;
            if(this.settingsMenuSelectionIndex < 0)this.settingsMenuSelectionIndex = this.settingsMenuEntries -1;
        }
        
        /// <summary>
        /// Options page has 7 rows, indices 0 to 6; going back from 0 lands on 6.
        /// </summary>
        public void NextMainMenuOptionsOption(bool forward)
        {
            if (forward)
                this.settingsMenuOptionsSelectionIndex++;
            else
                this.settingsMenuOptionsSelectionIndex--;
            if (this.settingsMenuOptionsSelectionIndex >= this.settingsMenuOptionsEntries) this.settingsMenuOptionsSelectionIndex = 0;
            if (this.settingsMenuOptionsSelectionIndex < 0) this.settingsMenuOptionsSelectionIndex = this.settingsMenuOptionsEntries - 1;

        }

        /// <summary>
        /// Two rows: each step in either direction toggles between 0 and 1.
        /// </summary>
        public void NextMultiplayerOption(bool forward)
        {
            if (forward)
                this.settingsMenuMultiplayerIndex++;
            else
                this.settingsMenuMultiplayerIndex--;
            if (this.settingsMenuMultiplayerIndex >= this.settingsMenuMultiplayerEntries) this.settingsMenuMultiplayerIndex = 0;
            if (this.settingsMenuMultiplayerIndex < 0) this.settingsMenuMultiplayerIndex = this.settingsMenuMultiplayerEntries - 1;
        }
        
        /// <summary>
        /// Two rows, so, as on the multiplayer page, each step toggles the index between 0 and 1.
        /// </summary>
        public void NextRacingMenuOption(bool forward)
        {
            if (forward)
                this.racingMenuSelectionIndex++;
            else
                this.racingMenuSelectionIndex--;
            if (this.racingMenuSelectionIndex >= this.racingMenuEntries) this.racingMenuSelectionIndex = 0;
            if (this.racingMenuSelectionIndex < 0) this.racingMenuSelectionIndex = this.racingMenuEntries - 1;
        }
        
        /// <summary>
        /// Three ghost rows: going forward from 2 wraps to 0, and going back from 0 wraps to 2.
        /// </summary>
        public void NextRacingMenuGhostSelectionOption(bool forward)
        {
            if (forward)
                this.racingMenuGhostSelectionIndex++;
            else
                this.racingMenuGhostSelectionIndex--;
            if (this.racingMenuGhostSelectionIndex >= this.racingMenuGhostEntries) this.racingMenuGhostSelectionIndex = 0;
            if (this.racingMenuGhostSelectionIndex < 0) this.racingMenuGhostSelectionIndex = this.racingMenuGhostEntries - 1;
        }
        
        /// <summary>
        /// With racingMenuTrackEntries at 5, the index runs from 0 to 4; going back from 0 lands on
        /// 4.
        /// </summary>
        public void NextRacingMenuTrackSelectionOption(bool forward)
        {
            if (forward)
                this.racingMenuTrackSelectionIndex++;
            else
                this.racingMenuTrackSelectionIndex--;
            if (this.racingMenuTrackSelectionIndex >= this.racingMenuTrackEntries) this.racingMenuTrackSelectionIndex = 0;
            if (this.racingMenuTrackSelectionIndex < 0) this.racingMenuTrackSelectionIndex = this.racingMenuTrackEntries - 1;
        }
        
        /// <summary>
        /// Four end-of-race rows: going forward from 3 returns to 0.
        /// </summary>
        public void NextRacingMenuEndOption(bool forward)
        {
            if (forward)
                this.racingMenuEndSelectionIndex++;
            else
                this.racingMenuEndSelectionIndex--;
            if (this.racingMenuEndSelectionIndex >= this.racingMenuEndEntries) this.racingMenuEndSelectionIndex = 0;
            if (this.racingMenuEndSelectionIndex < 0) this.racingMenuEndSelectionIndex = this.racingMenuEndEntries - 1;
        }

        /// <summary>
        /// Three controller-layout rows, indices 0 to 2.
        /// </summary>
        public void NextControllerLayoutOption(bool forward)
        {
            if (forward)
                this.setControllerLayoutIndex++;
            else
                this.setControllerLayoutIndex--;
            if (this.setControllerLayoutIndex >= this.setControllerLayoutEntries) this.setControllerLayoutIndex = 0;
            if (this.setControllerLayoutIndex < 0) this.setControllerLayoutIndex = this.setControllerLayoutEntries - 1;
        }

        /// <summary>
        /// Five plane rows: going back from 0 gives 4.
        /// </summary>
        public void NextPlaneOption(bool forward)
        {
            if (forward)
                this.settingsMenuPlaneSectionIndex++;
            else
                this.settingsMenuPlaneSectionIndex--;
            if (this.settingsMenuPlaneSectionIndex >= this.settingsMenuPlaneSectionEntries) this.settingsMenuPlaneSectionIndex = 0;
            if (this.settingsMenuPlaneSectionIndex < 0) this.settingsMenuPlaneSectionIndex = this.settingsMenuPlaneSectionEntries - 1;
        }


        /// <summary>
        /// Four graphics rows: going forward from 3 gives 0.
        /// </summary>
        public void NextGraphicsOption(bool forward)
        {
            if (forward)
                this.settingsMenuGraphicsSectionIndex++;
            else
                this.settingsMenuGraphicsSectionIndex--;
            if (this.settingsMenuGraphicsSectionIndex >= this.settingsMenuGraphicsSectionEntries) this.settingsMenuGraphicsSectionIndex = 0;
            if (this.settingsMenuGraphicsSectionIndex < 0) this.settingsMenuGraphicsSectionIndex = this.settingsMenuGraphicsSectionEntries - 1;
        }

        /// <summary>
        /// Three sound rows, indices 0 to 2, wrapping in both directions.
        /// </summary>
        public void NextSoundOption(bool forward)
        {
            if (forward)
                this.settingsMenuSoundSectionIndex++;
            else
                this.settingsMenuSoundSectionIndex--;
            if (this.settingsMenuSoundSectionIndex >= this.settingsMenuSoundSectionEntries) this.settingsMenuSoundSectionIndex = 0;
            if (this.settingsMenuSoundSectionIndex < 0) this.settingsMenuSoundSectionIndex = this.settingsMenuSoundSectionEntries - 1;
        }
        #endregion
    }
}
