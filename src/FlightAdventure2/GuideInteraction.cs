using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using FlightAdventure2.Properties;

namespace FlightAdventure2
{
    /// <summary>
    /// Gives more control over how guides popup in the game.
    /// If another guide wants to popup (sign in, storage device, player invite)
    /// while another guide is already visible, an exception is thrown.
    /// This class fixes the problem by pausing the game and show the new guide
    /// once the old one has disappeared.
    /// This class updates the guide status, and shows new guides.
    /// </summary>
    /// 
    public class GuideInteraction
    {
        #region public members
        public PlayerIndex playerIndex = PlayerIndex.One; // the player which interacts with the guide
        public bool validPlayerIndex = false;             // is the player index ok?
        public SignedInGamer gamer = null;                // the signed on gamer (player)
        public StorageDevice storageDevice = null;        // the selected storage device for saving/loading
        public string userText;                           // to save or load in the hard disk text input is required. That text
        public string storageName = "FlightAdventure2";   // name in the save folder
        #endregion

        #region private members
        #region titels and descriptions
        private string userTextTitle;                     // title in the yellow bar at the top
        private string userTextDescription;               // description above the text box
        #endregion

        #region display boolean settings (see also properties)
        /// <summary>
        /// the user needs to sign in with a passport account (required e.g. for high scores)
        /// </summary>
        private bool signInRequired = false;
        private bool signInRequiredActive = false;

        /// <summary>
        /// the user needs to select a storage device to save files
        /// </summary>
        private bool deviceSelectionRequired = false;
        private bool deviceSelectionRequiredActive = false;

        
        /// <summary>
        /// the the user is requested to enter text (e.g. save the score with an user name)
        /// </summary>
        private bool textInputRequired = false;
        private bool textInputRequiredActive = false;

        /// <summary>
        /// the user can invite other players for the session
        /// </summary>
        private bool playerInvite = false;
        private bool playerInviteActive = false;

        #region saving warnings
        /// <summary>
        /// When saving settings the user is shown a warning about overwriting annother file.
        /// is this warning already shown to the user?
        /// </summary>
        public bool saveSettingsWarningDisplayed = false;

        /// <summary>
        /// When saving racing info the user is shown a warning about overwriting annother file.
        /// is this warning already shown to the user?
        /// </summary>
        public bool saveRacingWarningDisplayed = false;

        /// <summary>
        /// When saving a replay the user is shown a warning about overwriting annother file.
        /// is this warning already shown to the user?
        /// </summary>
        public bool saveReplayWarningDisplayed = false;

        /// <summary>
        /// the user is shown a warning about when a new signed in gamer does not have a selected storage device.
        /// is this warning aready shown?
        /// </summary>
        public bool selectStorageWarningDisplayed = false;
        #endregion
        #endregion

        #region requests
        /// <summary>
        /// A request to invite other players has taken place. The actual invite is 
        /// performed when the guide is not visisible
        /// </summary>
        private bool requestForPlayerInvite = false;

        /// <summary>
        /// after a request for a storage action, the next possibility is
        /// to select a device to save on (harddisk, memory).
        /// We need to perform the save action after selecting the device
        /// </summary>
        public bool requestForDeviceActive = false;
        #endregion
        
        #region messages
        /// <summary>
        /// info about the guide (will be shown as a guide message). The message should be grapped
        /// and displayed by the caller, who also should show the guide and track when it disappears
        /// </summary>
        private List<GuideMessageInfo> guideMessages;
        
        /// <summary>
        /// error that is returned when the sign in fails
        /// </summary>
        private GuideMessageInfo signInError;

        /// <summary>
        /// error that is returned when selecting the storage device fails
        /// </summary>
        private GuideMessageInfo deviceSelectError;
        #endregion

        #region asynchronous call backs
        /// <summary>
        /// keep reference of callback permanently. This prevents repeated creation
        /// garbage (which in turn can fragment the memory heap)
        /// </summary>
        private AsyncCallback storageDeviceSelectorCallback;
        #endregion

        #region pauzing of game
        /// <summary>
        /// true when a guide is visible
        /// </summary>
        public bool guideWasVisible = false;

        /// <summary>
        /// one frame after the guide disappears. The message is raised in the update
        /// </summary>
        public bool triggerGuideClosing = false;

        /// <summary>
        /// true while the game should be paused because of guide actions
        /// </summary>
        public bool pauseForGuide = false;
        #endregion

        #region testing
        public bool testingFailSignIn = false;
        public bool testingFailDevice = false;
        public bool testingEnabled = false;
        #endregion

        #region signing on and off

        /// <summary>
        /// The gamer has changed: different gamer is signed in, is signed off,
        /// or is signed in after a period of being signed off.
        /// </summary>
        public bool gamerNewSignIn = false;

        /// <summary>
        /// a valid gamer was signed (gold) in at the previous call to check signed in gamer
        /// </summary>
        public bool gamerSignedOff = false;

        /// <summary>
        /// a different gamer was signed in at the previous call to check signed in gamer
        /// </summary>
        public bool gamerSwitch = false;

        #endregion
        #endregion

        #region constructor
        public GuideInteraction()
        {
            // The delegate is created once and reused for every device selector, so opening the
            // selector allocates no new delegate.
            storageDeviceSelectorCallback = new AsyncCallback(StorageDeviceSelectorCallback);
            // The queue starts empty; busy stays false until a message is added.
            guideMessages = new List<GuideMessageInfo>();
        }
        #endregion

        #region functions
        #region public
        /// <summary>
        /// set of messages that the caller should use to inform the user
        /// </summary>
        public void AddMessage(GuideMessageInfo info)
        {
            // Messages are shown first in, first out, one per Update while the guide is closed,
            // and the same instance can be queued more than once.
            guideMessages.Add(info);
        }

        #region game actions that use the guide
        /// <summary>
        /// Does nothing when a gamer is already known. Otherwise the sign-in guide is opened by the
        /// next Update, and errorCaseMessage is queued if no gamer is signed in once it closes.
        /// </summary>
        public void EnsureSignIn(GuideMessageInfo errorCaseMessage)
        {
            if (gamer == null)
            {
                signInRequired = true;
                // Clearing the active flag makes Update open the sign-in guide again, even if an
                // earlier request was still in progress.
                signInRequiredActive = false;
                signInError = errorCaseMessage;
                pauseForGuide = true;
            }
        }

        /// <summary>
        /// Does nothing when a device is already selected. The selector is opened by Update, and
        /// errorCaseMessage is queued by the callback if the result is null.
        /// </summary>
        public void EnsureDeviceSelected(GuideMessageInfo errorCaseMessage)
        {
            if (storageDevice == null)
            {
                // This makes DoGuideInteractionRequests return TryLoadSettings once nothing is
                // busy, so settings are loaded from the new device.
                requestForDeviceActive = true;

                deviceSelectionRequired = true;
                deviceSelectionRequiredActive = false;
                deviceSelectError = errorCaseMessage;
                pauseForGuide = true;
            }
        }

        /// <summary>
        /// Returns false and queues an error message when no gamer is signed in or the gamer lacks
        /// online session privileges. Otherwise the invite opens only after
        /// DoGuideInteractionRequests finds nothing busy.
        /// </summary>
        public bool ShowPlayerInviteDialog()
        {
            bool valid = true;

            if (validSignIn)
            {
                if (gamer.Privileges.AllowOnlineSessions)
                {
                    requestForPlayerInvite = true;
                    pauseForGuide = true;
                }
                else
                {
                    valid = false;
                    AddMessage(new GuideMessageInfo(
                        playerIndex,
                        "Inviting a player",
                        "Please sign in with a gold account",
                        MessageBoxIcon.Error));
                }
            }
            else
            {
                valid = false;
                AddMessage(new GuideMessageInfo(
                    playerIndex,
                    "Inviting a player",
                    "Please sign in with a gold account",
                    MessageBoxIcon.Error));
            }

            return valid;
        }

        /// <summary>
        /// defaultText is kept in userText and shown as the initial keyboard text. userText is
        /// replaced when the keyboard callback runs.
        /// </summary>
        public void GetTextInput(string title, string description, string defaultText)
        {
            userText = defaultText;
            userTextTitle = title;
            userTextDescription = description;
            // The keyboard has the lowest priority in Update, so it waits until sign-in, invite,
            // device selection and all queued messages are done.
            textInputRequired = true;
            textInputRequiredActive = false;
        }
        #endregion
        #endregion  //  public

        #region private
        /// <summary>
        /// Call this once per frame. It pauses the game while any guide is visible or any request
        /// is pending, and opens at most one new guide per call.
        /// </summary>
        public void Update()
        {
            // device disconnected?
            if (storageDevice != null)
                if (!storageDevice.IsConnected)
                    storageDevice = null; // remove the device, actions are required to get a new device

            if (Guide.IsVisible)
            {
                guideWasVisible = true;
                pauseForGuide = true;
            }
            else
            {
                // Set only on the first frame after the guide closes. It is cleared at the end of
                // Update, so the branches below see it for exactly one frame.
                if (guideWasVisible)
                {
                    // we need to send the closing to the user because of requests
                    // that have been postponed until after the guide is gone.

                    triggerGuideClosing = true;
                }

                guideWasVisible = false;
                // The flag is cleared here, but the branches below set it again while any request
                // is still pending.
                pauseForGuide = false;
            }

            // once the guide is not visible, the game can ask for other guide actions
            // it asks for one at the time
            if (!Guide.IsVisible)
            {
                // The branch order is the priority order: sign-in, then invite, then device, then
                // messages, then text input. Only the first pending request is handled in a frame.
                if (signInRequired)
                {
                    if (signInRequiredActive == false)
                    {
                        try
                        {
                            // This asks for one sign-in pane without requiring an online profile.
                            // If the guide is already visible, the active flag stays false and the
                            // call is retried next frame.
                            Guide.ShowSignIn(1, false);
                            signInRequiredActive = true;
                        }
                        catch (GuideAlreadyVisibleException)
                        {
                            // OK
                        }
                    }

                    // The request ends on the frame after the guide closes. The gamer is then read
                    // again for playerIndex, whether sign-in succeeded or not.
                    if (triggerGuideClosing)
                    {
                        signInRequired = false;
                        signInRequiredActive = false;

                        // This reads the slot directly, without checking validPlayerIndex.
                        gamer = Gamer.SignedInGamers[playerIndex];

                        if (gamer == null)
                        {
                            // signIn has failed
                            AddMessage(signInError);
                        }

                    }

                    pauseForGuide = true; // pause the game
                }
                else if (playerInvite)
                {
                    if (playerInviteActive == false)
                    {
                        try
                        {
                            Guide.ShowGameInvite(playerIndex, null);
                            playerInviteActive = true;
                        }
                        catch (GuideAlreadyVisibleException)
                        {
                            // OK
                        }
                    }

                    // The invite has no callback, so it is treated as finished when the guide
                    // closes.
                    if (triggerGuideClosing)
                    {
                        playerInvite = false;
                        playerInviteActive = false;
                    }

                    pauseForGuide = true; // pause the game
                }
                else if (deviceSelectionRequired)
                {
                    if (deviceSelectionRequiredActive == false)
                    {
                        try
                        {
                            // The flag is set before the selector begins, so the callback, which
                            // may run on another thread, sees it as true and reads the result.
                            deviceSelectionRequiredActive = true;

                            // force cache flush so that the thread executing
                            // the delegate knows about the fact that we're async
                            Thread.MemoryBarrier();
                            
                            // The selector completes only through StorageDeviceSelectorCallback,
                            // which clears deviceSelectionRequired. Until then every Update stays
                            // in this branch and keeps the game paused.
                            StorageDevice.BeginShowSelector(
                                storageDeviceSelectorCallback, null);
                        }
                        catch (GuideAlreadyVisibleException)
                        {
                            deviceSelectionRequiredActive = false;
                       }
                    }
                    
                    pauseForGuide = true; // pause the game
                }
                else if (guideMessages.Count > 0)
                {
                    try
                    {
                        if (!Guide.IsVisible)
                        {
                            // The message box is opened without a callback. Its closing is noticed
                            // only because Guide.IsVisible turns true and then false again.
                            Guide.BeginShowMessageBox(
                                guideMessages[0].playerIndex,
                                guideMessages[0].title,
                                guideMessages[0].message,
                                new string[] { Strings.OK },
                                0,
                                guideMessages[0].type,
                                null,
                                null);

                            // The message is removed only after the show call returns, so a
                            // GuideAlreadyVisibleException leaves it at the head of the queue.
                            guideMessages.RemoveAt(0); // proper message is send, remove it from the list.
                        }
                    }

                    catch (GuideAlreadyVisibleException)
                    {
                        // the message stays in the list and is shown at a later update.
                        // No need to raise exception
                    }
                    
                    pauseForGuide = true; // pause the game
                }

                else if (textInputRequired)
                {
                    if (textInputRequiredActive == false)
                    {
                        try
                        {
                            // A new callback delegate is allocated each time, unlike the stored
                            // device selector callback.
                            Guide.BeginShowKeyboardInput(
                                playerIndex,
                                userTextTitle,
                                userTextDescription,
                                userText,
                                new AsyncCallback(TextInputCallback),
                                null);

                            textInputRequiredActive = true;

                        }
                        catch (GuideAlreadyVisibleException)
                        {
                        }
                    }

                    pauseForGuide = true; // pause the game
                }
            }

            // Gamer changes are checked every frame, even while a guide is open.
            CheckSignedInGamer();


            // Cleared last, so the closing event is seen by the request branches in this frame
            // only.
            triggerGuideClosing = false;
        }

        /// <summary>
        /// delayed actions, like sign in and select storage device, may NOT take place while the game is globally paused
        /// </summary>
        public GuideInterActionCommand DoGuideInteractionRequests(
            AircraftObject aircraft,
            MenuCube menu, 
            Racing race)
        {
            // Returns TryLoadSettings only on the frame the device request is processed; otherwise
            // it returns None.
            GuideInterActionCommand interactionCommand = GuideInterActionCommand.None;

            #region load settings
            if (requestForDeviceActive)
            {
                // Every request below waits while busy is true, so any queued message or open
                // guide step delays it to a later frame.
                if (busy == false)
                {
                    interactionCommand = GuideInterActionCommand.TryLoadSettings; // first try to load
                    requestForDeviceActive = false; // request was processed
                }
            }
            #endregion

            #region invite players
            
            if (requestForPlayerInvite)
            {
                if (busy == false)
                {
                    playerInvite = true;     // dialog for inviting other players.
                    requestForPlayerInvite = false; // request was processed
                }
            }
            #endregion

            #region replay saving
            if (aircraft.replay.SignInRequestForSave)
            {
                // sign in is requested for replay saving.

                if (busy == false)
                {
                    menu.pageContainer.UIPageReplayMenuSave.userFailedToLogIn = false;
                    menu.pageContainer.UIPageReplayMenuSave.userFailedToSelectStorage = false;

                    // Both failure flags were reset above, so after this call they describe only
                    // the current attempt.
                    if (validSignIn && validDevice)
                    {
                        aircraft.replay.SignInRequestForSave = false;
                        aircraft.replay.ShowSaveScreen(this); // continue with suspended request
                        menu.pageContainer.UIPageReplayMenuSave.fileDescriptionsAvailable = true;
                    }
                    else
                    {
                        if(!validSignIn)
                            menu.pageContainer.UIPageReplayMenuSave.userFailedToLogIn = true;

                        if(!validDevice)
                            menu.pageContainer.UIPageReplayMenuSave.userFailedToSelectStorage = true;
                    
                        // When sign-in or device is missing, the save request is dropped, not
                        // retried, and the screen falls back to the options menu.
                        aircraft.replay.SignInRequestForSave = false;
                        aircraft.replay.optionsMenuActive = true;
                        aircraft.replay.replaySaveScreenActive = false;
                    }
                }
            }
            
            #endregion

            #region replay loading
            if (aircraft.replay.SignInRequestForLoad)
            {
                // sign in is requested for replay loading.

                if (busy == false)
                {
                    menu.pageContainer.UIPageReplayMenuLoad.userFailedToLogIn = false;
                    menu.pageContainer.UIPageReplayMenuLoad.userFailedToSelectStorage = false;

                    if (validSignIn && validDevice)
                    {
                        aircraft.replay.SignInRequestForLoad = false;
                        aircraft.replay.ShowLoadScreen(this); // continue with suspended request
                        menu.pageContainer.UIPageReplayMenuLoad.fileDescriptionsAvailable = true;
                    }
                    else
                    {
                        if(!validSignIn)
                            menu.pageContainer.UIPageReplayMenuLoad.userFailedToLogIn = true;

                        if(!validDevice)
                            menu.pageContainer.UIPageReplayMenuLoad.userFailedToSelectStorage = true;
                    
                        // Same fallback as for saving: the load request is dropped and the options
                        // menu is shown again.
                        aircraft.replay.SignInRequestForLoad = false;
                        aircraft.replay.optionsMenuActive = true;
                        aircraft.replay.replayLoadScreenActive = false;
                    }
                }
            }

            #endregion
            
            #region load the racing info
            if (race.RaceInfoLoadRequest)
            {
                if (busy == false)
                {
                    // The request is cleared before loading, so a failed load is not retried
                    // automatically.
                    race.RaceInfoLoadRequest = false;
                    if (validSignIn && validDevice)
                    {
                        bool success = race.LoadRaceInfo(this);

                        if (success)
                        {
                            race.RaceInfoAvailable = true;
                        }
                        else
                        {
                            race.RaceInfoAvailable = false;
                            AddMessage(new GuideMessageInfo(
                                playerIndex,
                                "Loading Racing Info",
                                "Race Info could not be loaded",
                                MessageBoxIcon.Error));
                        }
                    }
                    else
                    {
                        // message is given by the interaction, no other steps have to be taken                        
                    }

                    // The racing menu is told the load is done in every case, success or not, so
                    // it stops waiting.
                    menu.pageContainer.UIPageRacingMenu.loadingRaceInfoDone = true;
                }
            }
            #endregion

            #region save the racing info (tracktime / lootimes)
            if (race.RaceInfoSaveRequest)
            {
                if (busy == false)
                {
                    // Cleared before saving, so each request causes exactly one save attempt.
                    race.RaceInfoSaveRequest = false;
                    if (validSignIn && validDevice)
                    {
                        bool success = race.SaveRaceInfo(this);

                        if (success)
                        {
                            // screen guidance

                            if (race.SaveRequestFromGhostPage)
                            {
                                // The ghost preparation step reports both a done flag and a
                                // success flag; the final ghost step reports only done.
                                if (race.SaveRequestPreparationGhostPage)
                                {
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoStep1Done = true;
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoStep1Success = true;
                                }
                                else
                                {
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoDone = true;
                                }
                            }
                            else
                            {
                                menu.pageContainer.UIPageRacingMenuEndRace.savingDone = true;
                                menu.pageContainer.UIPageRacingMenuEndRace.savingSuccess = true;
                            }
                        }
                        else
                        {
                            // screen guidance

                            if (race.SaveRequestFromGhostPage)
                            {
                                if (race.SaveRequestPreparationGhostPage)
                                {
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoStep1Done = true;
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoStep1Success = false;
                                }
                                else
                                {
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoDone = true;
                                }
                            }
                            else
                            {
                                menu.pageContainer.UIPageRacingMenuEndRace.savingDone = true;
                                menu.pageContainer.UIPageRacingMenuEndRace.savingSuccess = false;
                            }
                        }
                    }
                    else
                    {
                        // screen guidance
                       
                            if (race.SaveRequestFromGhostPage)
                            {
                                if (race.SaveRequestPreparationGhostPage)
                                {
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoStep1Done = true;
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoStep1Success = false;
                                }
                                else
                                {
                                    menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingInfoDone = true;
                                }
                            }
                            else
                            {
                                menu.pageContainer.UIPageRacingMenuEndRace.savingDone = true;
                                menu.pageContainer.UIPageRacingMenuEndRace.savingSuccess = false;
                            }

                        // message is given by the interaction, no other steps have to be taken
                    }
                }
            }
            #endregion

            #region replay naming
            if (aircraft.replay.replayNameRequestActive)
            {
                if (busy == false)
                {
                    // The replay is saved in its current slot only after the guide is no longer
                    // busy.
                    aircraft.replay.SaveInCurrentSlot(this);
                    aircraft.replay.replayNameRequestActive = false;
                }
            }
            #endregion

            #region check whether sign in / device is still available for menu pages
            if (aircraft.replay.optionsMenuActive)
            {
                if (aircraft.replay.replaySaveScreenActive || aircraft.replay.replayLoadScreenActive)
                {
                    // the current player is signed off while using menu pages

                    if ((!validSignIn) || (!validDevice))
                    {
                        aircraft.replay.replayLoadScreenActive = false;
                        aircraft.replay.replaySaveScreenActive = false;
                    }
                }
            }
            #endregion
            
            return interactionCommand;

        } // DoGuideInteractionRequests


        /// <summary>
        /// Compares the stored gamer with the gamer now in playerIndex's slot and sets the three
        /// change flags for this call only. Nothing happens unless validPlayerIndex is true.
        /// </summary>
        public void CheckSignedInGamer()
        {
            // because players can sign in and off at any time, both at the menu (where the player index is not capable yet
            // to use achievements and needs guide actions) and during driving (where the player index is already being
            // requested achievements) the sign in can be checked at any time.

            gamerNewSignIn = false;
            gamerSignedOff = false;
            gamerSwitch = false;
            if (validPlayerIndex)
            {
                if (gamer != Gamer.SignedInGamers[playerIndex])
                {
                    SignedInGamer newGamer = Gamer.SignedInGamers[playerIndex]; // need to compare

                    // A switch counts as a new sign-in too, so a new device is requested for the
                    // new gamer.
                    if (gamer != null && newGamer != null)
                    {
                        if (gamer != newGamer)
                        {
                            gamerSwitch = true;
                            gamerNewSignIn = true;
                        }
                    }
                    if (gamer != null && newGamer == null)
                    {
                        gamerSignedOff = true;
                    }
                    if (gamer == null && newGamer != null)
                    {
                        gamerNewSignIn = true;
                    }
                    // The stored gamer is updated before the flags are used, so the next call
                    // reports no change.
                    gamer = Gamer.SignedInGamers[playerIndex];

                    if (gamerSwitch || gamerSignedOff || gamerNewSignIn)
                    {
                        // Any change drops the device and resets the overwrite warnings, so the
                        // next gamer is warned again.
                        storageDevice = null; // lose the connection after a switch to be sure the right device is valid for the gamer

                        // reset warning displayed
                        saveSettingsWarningDisplayed = false; 
                        saveRacingWarningDisplayed = false;
                        saveReplayWarningDisplayed = false;  
                        selectStorageWarningDisplayed = false;
                    }
                    // This queues device selection and pauses the game, even when no save or load
                    // is pending.
                    if (gamerNewSignIn)
                    {
                        // after a new sign in, a new storage device should be selected next time a load/save is required.

                        EnsureDeviceSelected(new GuideMessageInfo(
                                playerIndex,
                                "New Gamer",
                                "Please Select a storage device for saving and loading",
                                MessageBoxIcon.Warning));


                    }

                }
            } // validPlayerIndex
        } // void CheckSignedInGamer()

        #endregion
        #endregion  //functions
        #region Guide Callback Action

        // this call back gets the text the user entered in the keyboard input
        private void TextInputCallback(IAsyncResult result)
        {
            // This may run on a guide thread. The result is null when the user cancels, and null
            // userText is left as it is.
            userText = Guide.EndShowKeyboardInput(result);

            // filter out characters that cannot show
            if (userText != null)
            {
                char[] letters = userText.ToCharArray();
                for (int i = 0; i < letters.Length; i++)
                {
                    // Every character outside printable ASCII (space through '~') becomes '_'; for
                    // example "Añ\t" becomes "A__".
                    if (letters[i] < 32 || letters[i] > 126)
                        letters[i] = '_';
                }
                userText = new String(letters);
            }

            textInputRequired = false;
            textInputRequiredActive = false;
        }
        private void StorageDeviceSelectorCallback(IAsyncResult result)
        {
            // The result is read only while the active flag is set; otherwise the previous
            // storageDevice is kept.
            if (deviceSelectionRequiredActive)
            {
                storageDevice = StorageDevice.EndShowSelector(result);
            }

            deviceSelectionRequired = false;
            deviceSelectionRequiredActive = false;

            // A null device, whether cancelled or never selected, queues the error passed to
            // EnsureDeviceSelected.
            if (storageDevice == null)
            {
                AddMessage(deviceSelectError);
            }
            
        }

        #endregion
        #region Validity and busy checkers

        public bool validSignIn
        {
            get
            {
                // Test switches act only when testingEnabled is true as well.
                if (testingFailSignIn && testingEnabled)
                    return false;

                return (gamer != null);
            }
        }

        public bool validDevice
        {
            get
            {
                if (testingFailDevice && testingEnabled)
                    return false;

                return (storageDevice != null);
            }
        }

        public bool readyToSave
        {
            get
            {
                return validDevice && validSignIn;
            }
        }

        public bool readyToLoad
        {
            get
            {
                return validDevice && validSignIn;
            }
        }

        /// <summary>
        /// True while any guide step or queued message is pending. DoGuideInteractionRequests
        /// postpones all delayed actions until it becomes false.
        /// </summary>
        public bool busy
        {
            get
            {
                return signInRequired ||
                    playerInvite ||
                    deviceSelectionRequired ||
                    guideMessages.Count > 0 ||
                    textInputRequired;
            }
        }

        #endregion
    } // GuideInteraction class
} // namespace FlightAdventure2
