/*
 * Tracks a race between the local player and either a network opponent or a recorded ghost, and
 * keeps per-track ghost and record data. A Track object, picked by number in
 * CreateNewTrackInstance, holds gate progress and finish results, and most methods here only
 * forward to it, so Init must run before Update or any forwarding call. Finishing times reach
 * firstPlaceTime, SecondPlaceTime and the Countdown through GateCleared, GateClearedOpponent or
 * CheckGhostWinningTime. In a network session the host raises transfer flags and the client copies
 * the host's times in Update. The per-track arrays go to and from a "GhostInfo" file in a storage
 * container. Ghost replays are saved and loaded on a worker thread whose end the caller polls with
 * CheckSavingFinished and CheckLoadingFinished.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace FlightAdventure2
{
	public class Racing
	{
		/// <summary>
		/// Length of every per-track array, used once in the constructor. It must not change
		/// afterwards, because ResetRaceInfo, WriteGhostInfo and ReadGhostInfo loop up to this
		/// value over those arrays. The GhostInfo file layout also holds exactly this many records.
		/// </summary>
		public  int maxTracks = 6;

		/// <summary>
		/// Created in Init rather than the constructor, because Countdown.Init needs the graphics
		/// device. NewRace and every finish method use it, so they need Init first.
		/// </summary>
		public Countdown countdown;
		public bool raceActive = false;


		/// <summary>
		/// Index into the per-track arrays and the track number passed to CreateNewTrackInstance by
		/// NewRace. It also names the ghost file, so track 2 gives "2_ghost".
		/// </summary>
		public int currentTrack = 0;

		/// <summary>
		/// Per-track ghost data, one entry per track. It is written to GhostInfo in the order name,
		/// availability, start position, winning time. LoadGhost copies ghostName into
		/// remotePlayerName.
		/// </summary>
		public string[] ghostName;
		public bool[] ghostAvailable;
		/// <summary>
		/// Holds 0 or 1. SaveGhost flips it for the current track before writing, and IsGhostOnZero
		/// tests it against 0.
		/// </summary>
		public int[] ghostStartPos;
		/// <summary>
		/// Compared against countdown.currentTime by CheckGhostWinningTime to decide when the ghost
		/// crosses the line.
		/// </summary>
		public int[] ghostWinningTime;
		/// <summary>
		/// Best winning time per track and who set it, kept by UpdateRaceInfo. A time of 0 or less
		/// counts as no record yet.
		/// </summary>
		public string[] trackRecordHolder;
		public int[] trackRecordTime;
		/// <summary>
		/// Only when this is true does PrepareForSavingRaceInfo do anything.
		/// PrepareForLoadingRaceInfo clears it when sign-in or a storage device is missing.
		/// </summary>
		public bool RaceInfoAvailable = false;
		public bool LoadingRaceInfoError = false;
		/// <summary>
		/// Copies of the arguments to PrepareForSavingRaceInfo. They are stored on every call, even
		/// when RaceInfoAvailable is false.
		/// </summary>
		public bool SaveRequestFromGhostPage = false;
		public bool SaveRequestPreparationGhostPage = false;
		/// <summary>
		/// Raised by the Prepare methods and never cleared in this class, so whatever code acts on
		/// them must reset them.
		/// </summary>
		public bool RaceInfoSaveRequest = false;
		public bool RaceInfoLoadRequest = false;


		/// <summary>
		/// savingActive is the caller's busy flag, and savingOK is the result. Both are set in
		/// SaveGhost, and savingOK is rewritten by the worker thread.
		/// </summary>
		public bool savingActive = false;
		/// <summary>
		/// Set only by the worker thread in its finally block, and read and cleared by
		/// CheckSavingFinished on the caller's thread. It is volatile so the poll sees the write,
		/// and savingOK is always written before it.
		/// </summary>
		private volatile bool savingFinished = false;
		public bool savingOK = false;

		public bool loadingActive = false;
		/// <summary>
		/// Same handshake as savingFinished, but between BackgroundLoad and CheckLoadingFinished.
		/// </summary>
		private volatile bool loadingFinished = false;
		public bool loadingOK = false;

		/// <summary>
		/// Progress value for display, copied from the replay's own fileProgress. It is reset to 0
		/// when a worker starts and when a poll sees it finish.
		/// </summary>
		public volatile float fileProgress = 0;

		/// <summary>
		/// Device captured on the caller's thread so the worker threads never touch the
		/// GuideInteraction object. The synchronous SaveRaceInfo and LoadRaceInfo also overwrite
		/// it.
		/// </summary>
		private StorageDevice tempFileDevice = null;

		/// <summary>
		/// Reset to 0 by ResetRaceVariables and ResetMultiplayerFlags.
		/// </summary>
		public int multiplayer_hostPreviousGate = 0;
		public int multiplayer_clientPreviousGate = 0;
        /// <summary>
        /// Set to 0 by Init, NewRace and ResetMultiplayerTime.
        /// </summary>
        public int multiplayer_Time;

		//Multiplayer racing request
		public bool multiplayer_LocalRacingRequest = false;        //Is set if the local player wants to race against a remote player, reset when local race starts
		public bool multiplayer_LocalRacingRequestResponse = false;//Is set if the local player responds to a remote race request
		public bool multiplayer_LocalRacingRequestAccepted = false;//Is set if the local player accepts a remote player's request
		public bool multiplayer_LocalRacingRequestDenied = false;  //Is set if the local player denies a remote player's request
		public bool multiplayer_RemoteRacingRequestAccepted = false;//Is set if the remote player accepts the local player's request
		public bool multiplayer_RemoteRacingRequestDenied = false;  //Is set if the remore player denies the local player's request

		//Multiplayer race settings		
		public bool multiplayer_HostReady = false;  //Is set when the game host is ready to race
		public bool multiplayer_ClientReady = false;//Is set when the remote host is ready to race
		//multiplayer_Time declared in public section
		
		//Multiplayer pre-race options
		public bool multiplayer_HostGivesUp = false;  //Is set if the game host quits the race
		public bool multiplayer_ClientGivesUp = false;//Is set if the remote host quits the race

		//Multiplayer in-race check
		public int multiplayer_currentHostGate = 0;
		public int multiplayer_currentClientGate = 0;

		//Winning times
		public int firstPlaceTime = 0;
		public  int SecondPlaceTime = 0;

		//Host transfer flags
		public bool mu_needToTransferFirstPlace = false;
		public bool mu_receivedFirstPlace = false;
		public bool mu_needToTransferSecondPlace = false;
		public bool mu_receivedSecondPlace = false;

		/// <summary>
		/// Placeholders until the caller sets them. UpdateRaceInfo stores them as record holders,
		/// and LoadGhost replaces remotePlayerName with the track's ghost name.
		/// </summary>
		public string localPlayerName;
		public string remotePlayerName;

        public int localPlayerStartPosition;// 0 means gate 0 and a separate start, 1 means start at first gate directly

        /// <summary>
        /// Null until Init. GetRaceStartPosition is the only method that checks for null; every
        /// other forwarding call dereferences it directly.
        /// </summary>
        private Track currentTrackInstance;

        /// <summary>
        /// A new thread is created for each ghost save or load. Both workers read the shared
        /// filename, tempFileDevice, storageName and aircraftToSave, so starting another one while
        /// a worker runs changes what that worker reads.
        /// </summary>
        private Thread BackgroundFileAction;

        private string storageName;
        /// <summary>
        /// Set to "&lt;track&gt;_ghost" before a worker starts. BackgroundSave switches it to
        /// "GhostInfo" partway through a save.
        /// </summary>
        private string filename;

        /// <summary>
        /// The aircraft whose replay is written by a ghost save or filled by a ghost load.
        /// CheckSavingFinished and CheckLoadingFinished read its replay, so they only work after
        /// SaveGhost or LoadGhost has set it.
        /// </summary>
        private AircraftObject aircraftToSave;
        
 
        /// <summary>
        /// Gamertag last seen by SaveRaceInfo. When the gamer goes null after a tag was seen, the
        /// sign-in warning is re-armed once and this is cleared, so the warning is not re-armed on
        /// every call.
        /// </summary>
        private string lastValidGamer = String.Empty;
 
		/// <summary>
		/// Allocates the per-track arrays at maxTracks length and fills them with defaults. The
		/// countdown and track object wait for Init, which has the graphics device.
		/// </summary>
		public Racing()
		{
			ghostName = new string[maxTracks];
			ghostAvailable = new bool[maxTracks];
			ghostStartPos = new int[maxTracks];
			ghostWinningTime = new int[maxTracks];
			trackRecordHolder = new string[maxTracks];
			trackRecordTime = new int[maxTracks];
			ResetRaceInfo();


			localPlayerName = "Mr. Uninitialized";
			remotePlayerName = "Mr. Uninitialized";
		}
		
		
		/// <summary>
		/// Must run before any other race call. It starts on IslandHopper, but unlike
		/// CreateNewTrackInstance it does not call InitRace on it.
		/// </summary>
		public void Init(GraphicsDevice device)
		{
			countdown = new Countdown();
			countdown.Init(device);
			multiplayer_Time = 0;
            currentTrackInstance = new IslandHopper();
		}
		
		/// <summary>
		/// Prepares a fresh race on currentTrack, replacing the track object. Readiness, give-up
		/// flags and winning times are left alone; they have their own reset methods.
		/// </summary>
		public void NewRace()
		{
			multiplayer_Time = 0;
			countdown.Reset();
			ResetMultiplayerFlags();
            CreateNewTrackInstance(currentTrack);
		}
		
        public void ResetMultiplayerTime()
        {
            multiplayer_Time = 0;
            
        }

        public void ResetMultiplayerReadiness()
        {
            multiplayer_HostReady = false;
            multiplayer_ClientReady = false;
        }

		public void ResetWinningTimes()
		{
			firstPlaceTime = 0;
			SecondPlaceTime = 0;
		}
		
		/// <summary>
		/// Clears gate tracking, race-request flags and place-time transfer flags. Readiness,
		/// give-up flags and the winning times themselves stay as they are.
		/// </summary>
		public void ResetMultiplayerFlags()
		{
			multiplayer_hostPreviousGate = 0;
			multiplayer_clientPreviousGate = 0;
			ResetMultiplayerRacingRequestFlags();

			multiplayer_currentHostGate = 0;
			multiplayer_currentClientGate = 0;

			mu_needToTransferFirstPlace = false;
			mu_receivedFirstPlace = false;
			mu_needToTransferSecondPlace = false;
			mu_receivedSecondPlace = false;
		}
		
		public void ResetMultiplayerRacingRequestFlags()
		{
			multiplayer_LocalRacingRequest = false;
			multiplayer_LocalRacingRequestResponse = false;
			multiplayer_LocalRacingRequestAccepted = false;
			multiplayer_LocalRacingRequestDenied = false;
			multiplayer_RemoteRacingRequestAccepted = false;
			multiplayer_RemoteRacingRequestDenied = false;
		}
		
		public void ResetMultiplayerGiveUpFlags()
		{
			multiplayer_HostGivesUp = false;
			multiplayer_ClientGivesUp = false;
		}

        public void ResetLights()
        {
            currentTrackInstance.ResetLightInfo();
        }


		
		/// <summary>
		/// Before Init there is no track object, so this falls back to the rw15 start position
		/// instead of throwing.
		/// </summary>
		public PlaneStartPositions GetRaceStartPosition()
		{
            if (currentTrackInstance == null)
            {
                return (PlaneStartPositions)PlaneStartPositions.rw15;
            }
            else
            {
                return currentTrackInstance.trackStartPosition;
            }
		}


		
		/// <summary>
		/// Advances the track on every call, then syncs place times only while a network session
		/// exists.
		/// </summary>
		public void Update(int time, Multiplayer multiplayer)
		{
            currentTrackInstance.Update(time);

            if (!multiplayer.SessionExists())
            {
                return;
            }

            // The host owns the times. Once the session info reports a time as received, the
            // matching transfer flag drops so it stops being offered.
            if (multiplayer.Host)
            {
                if (multiplayer.multiplayerInfo.FirstTimeReceived)
                {
                    mu_needToTransferFirstPlace = false;
                }
                if (multiplayer.multiplayerInfo.SecondTimeReceived)
                {
                    mu_needToTransferSecondPlace = false;
                }
            }
            else
            {
                // A client only accepts host times after the countdown has signalled the start.
                // Each call that sees a sending flag copies hostTime again. If both flags are set
                // in the same call, first and second place both get that one hostTime.
                if (countdown.signalStart)
                {
                    if (multiplayer.multiplayerInfo.SendingFirstTime)
                    {
                        firstPlaceTime = multiplayer.multiplayerInfo.hostTime;
                        countdown.SetWinningTime(firstPlaceTime);
                        mu_receivedFirstPlace = true;
                    }
                    if (multiplayer.multiplayerInfo.SendingSecondTime)
                    {
                        SecondPlaceTime = multiplayer.multiplayerInfo.hostTime;
                        countdown.SetSecondTime(SecondPlaceTime);
                        mu_receivedSecondPlace = true;
                    }
                }

            }

		}

        /// <summary>
        /// Maps track numbers 0 to 5 to their Track types, so 3 gives DesertTrail. Any other
        /// number, negative ones included, falls back to IslandHopper. InitRace is then called on
        /// the new object. currentTrack is not changed, so the per-track arrays still use the old
        /// index.
        /// </summary>
        public void CreateNewTrackInstance(int trackNo)
        {
            ResetRaceVariables();
            switch (trackNo)
            {
                case 0:
                    currentTrackInstance = new IslandHopper();
                    break;
                case 1:
                    currentTrackInstance = new CapeElephant();
                    break;
                case 2:
                    currentTrackInstance = new FishCourse();
                    break;
                case 3:
                    currentTrackInstance = new DesertTrail();
                    break;
                case 4:
                    currentTrackInstance = new WestCoast();
                    break;
                case 5:
                    currentTrackInstance = new DeathValley();
                    break;
                default:
                    currentTrackInstance = new IslandHopper();
                    break;
            }
            currentTrackInstance.InitRace();
        }

        /// <summary>
        /// Resets only the previous-gate counters. Request, transfer and finish state are handled
        /// by ResetMultiplayerFlags.
        /// </summary>
        public void ResetRaceVariables()
        {
            multiplayer_hostPreviousGate = 0;
            multiplayer_clientPreviousGate = 0;
        }

        public void SetReplayLightBaseAndNumber(int replayLightBase, int replayLightNumber)
        {
            currentTrackInstance.SetReplayLightBaseAndNumber(replayLightBase, replayLightNumber);
        }

        /// <summary>
        /// Stores the number without checking it. The track object changes only on the next
        /// NewRace, but the ghost and record methods use the new index at once, so it must be
        /// between 0 and maxTracks - 1.
        /// </summary>
        public void SetCurrentTrack(int trackNo)
        {
            currentTrack = trackNo;
        }

        public void BothFinish()
        {
            currentTrackInstance.BothFinish();
        }

        public bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            return currentTrackInstance.GetNextCameraFrame(ref position, ref lookAtPoint);
        }

        public void GiveUp()
        {
            currentTrackInstance.GiveUp();
        }

        public void RemoteGivesUp()
        {
            currentTrackInstance.RemoteGivesUp();
        }

        /// <summary>
        /// Acts as the ghost's side of a race against time and does nothing once the remote side
        /// has finished. When the countdown reaches the stored time, the ghost finishes. It takes
        /// first place if the local player has not already won, and second place otherwise. For
        /// example, with a stored 5400 and currentTime 5400, the ghost finishes, and if the local
        /// player finished earlier at 5200 as winner, 5400 becomes SecondPlaceTime.
        /// </summary>
        public void CheckGhostWinningTime()
        {
            if (!currentTrackInstance.remotePlayerFinishes)
            {
                // A stored time of 100 or less, including the 0 that ResetRaceInfo leaves on
                // tracks without data, marks the ghost finished and given up at once, so it never
                // gets a place time.
                if (ghostWinningTime[currentTrack] > 100)
                {
                    if (ghostWinningTime[currentTrack] <= countdown.currentTime)
                    {
                        currentTrackInstance.remotePlayerFinishes = true;
                        if (!currentTrackInstance.localPlayerWins)
                        {
                            currentTrackInstance.remotePlayerWins = true;
                            firstPlaceTime = ghostWinningTime[currentTrack];
                            countdown.SetWinningTime(firstPlaceTime);
                        }
                        else
                        {
                            SecondPlaceTime = ghostWinningTime[currentTrack];
                            countdown.SetSecondTime(SecondPlaceTime);
                        }

                    }
                }
                else
                {
                    currentTrackInstance.remotePlayerFinishes = true;
                    currentTrackInstance.remotePlayerGaveUp = true;
                }
            }
        }

        /// <summary>
        /// Forwards the gate to the track, which decides finish and win. Only the host records a
        /// time, taken from the countdown at this moment, and flags it for transfer. A loser who
        /// gave up gets no second-place time. Clients receive their times in Update instead.
        /// </summary>
        public void GateCleared(bool iAmHost)
        {
            currentTrackInstance.GateCleared();

            if (iAmHost && currentTrackInstance.localPlayerFinishes)
            {
                if (currentTrackInstance.localPlayerWins)
                {
                    firstPlaceTime = countdown.currentTime;
                    countdown.SetWinningTime(countdown.currentTime);
                    mu_needToTransferFirstPlace = true;
                }
                else
                {
                    if (!currentTrackInstance.localPlayerGaveUp)
                    {
                        SecondPlaceTime = countdown.currentTime;
                        countdown.SetSecondTime(countdown.currentTime);
                        mu_needToTransferSecondPlace = true;
                    }
                }
            }

        }

        /// <summary>
        /// The host's mirror of GateCleared for the opponent. The opponent's place time is the
        /// host's countdown time when the opponent's gate is processed, not a time sent by the
        /// opponent.
        /// </summary>
        public void GateClearedOpponent(bool iAmHost)
        {
            currentTrackInstance.GateClearedOpponent();


            if (iAmHost && currentTrackInstance.remotePlayerFinishes)
            {
                if (currentTrackInstance.remotePlayerWins)
                {
                    firstPlaceTime = countdown.currentTime;
                    countdown.SetWinningTime(countdown.currentTime);
                    mu_needToTransferFirstPlace = true;
                }
                else
                {
                    if (!currentTrackInstance.remotePlayerGaveUp)
                    {
                        SecondPlaceTime = countdown.currentTime;
                        countdown.SetSecondTime(countdown.currentTime);
                        mu_needToTransferSecondPlace = true;
                    }
                }
            }

        }

        /// <summary>
        /// These accessors expose the track object's collision sets, results, gate progress, lights
        /// and state. Each dereferences currentTrackInstance with no null check, so Init must have
        /// run.
        /// </summary>
        public int GetCollisionObjectCoordinateSetNumber()
        {
            return currentTrackInstance.GetCollisionObjectCoordinateSetNumber() ;
        }

        public int GetOpponentCollisionObjectCoordinateSetNumber()
        {
            return currentTrackInstance.GetOpponentCollisionObjectCoordinateSetNumber();
        }

        public bool localPlayerFinishes()
        {
            return currentTrackInstance.localPlayerFinishes;
        }

        public bool localPlayerWins()
        {
            return currentTrackInstance.localPlayerWins;
        }

        public bool localPlayerGaveUp()
        {
            return currentTrackInstance.localPlayerGaveUp;
        }

        public bool remotePlayerFinishes()
        {
            return currentTrackInstance.remotePlayerFinishes;
        }

        public bool remotePlayerWins()
        {
            return currentTrackInstance.remotePlayerWins;
        }

        public bool remotePlayerGaveUp()
        {
            return currentTrackInstance.remotePlayerGaveUp;
        }

        public bool BothHaveFinished()
        {
            return currentTrackInstance.BothHaveFinished();
        }

        public bool BothGaveUp()
        {
            return currentTrackInstance.BothGaveUp();
        }

        public int numberOfGates()
        {
            return currentTrackInstance.numGates;
        }

        public int currentGate()
        {
            return currentTrackInstance.currentGate;
        }

        public int currentOpponentGate()
        {
            return currentTrackInstance.currentOpponentGate;
        }

        public int GetCurrentTime()
        {
            return currentTrackInstance.currentTime;
        }

        public int GetLightBase()
        {
            return currentTrackInstance.GetLightBase();
        }

        public int GetNumberOfLightPairs()
        {
            return currentTrackInstance.GetNumberOfLightPairs();
        }

        public void StartRace()
        {
            currentTrackInstance.StartRace();
        }

        public bool IsFinished()
        {
            return currentTrackInstance.IsFinished();
        }





		/// <summary>
		/// No bounds check, so a track number outside 0 to maxTracks - 1 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public bool IsGhostAvailableForTrack( int trackNo )
		{
			bool toReturn = ghostAvailable[trackNo];
			return toReturn;
		}
		
		/// <summary>
		/// Treats a stored start position of 0 as "on zero". Any other value, in practice 1 from
		/// SaveGhost, gives false.
		/// </summary>
		public bool IsGhostOnZero(int trackNo)
		{
			return (GetGhostStartPosition(trackNo) == 0);
		}

        public int GetGhostStartPosition(int trackNo)
        {
            return ghostStartPos[trackNo];
        }

		
		/// <summary>
		/// Sets "NA" names and zero values for every track. A zero record time means no record in
		/// UpdateRaceInfo, and a zero ghost time makes the ghost give up at once in
		/// CheckGhostWinningTime.
		/// </summary>
		public void ResetRaceInfo()
		{
			for (int a = 0; a < maxTracks; a++)
			{
				ghostName[a] = "NA";
			    ghostAvailable[a] = false;
			    ghostStartPos[a] = 0;
			    ghostWinningTime[a] = 0;
				trackRecordHolder[a] = "NA";
				trackRecordTime[a] = 0;
			}
		}
		
		public void UpdateRaceInfo()//call when the loser finished the race
		{
			// Whoever won, local or remote, the candidate record is firstPlaceTime. With no
			// winner, for example both gave up, nothing changes.
			int toCheck = firstPlaceTime;
			string newTrackHolder = "unknown";
			bool needsUpdate = false;
			
			if (localPlayerWins())
			{
				needsUpdate = true;
				newTrackHolder = localPlayerName;
			}
			else if (remotePlayerWins())
			{
				needsUpdate = true;
				newTrackHolder = remotePlayerName;
			}
			
			if (needsUpdate)
			{
				// An unset record is always replaced, and an equal time also replaces the holder.
				// With a record of 6000, a winner at 5800 takes it, while a winner at 6200 leaves
				// it.
				if (trackRecordTime[currentTrack] <= 0 || trackRecordTime[currentTrack] >= toCheck)
				{
					trackRecordTime[currentTrack] = toCheck;
					trackRecordHolder[currentTrack] = newTrackHolder;
				}
			}
			
		}
		
		/// <summary>
		/// Always stores the two ghost-page flags, but only acts while RaceInfoAvailable is true. A
		/// missing sign-in or device produces one warning until saveRacingWarningDisplayed is
		/// cleared. With both present, it asks the guide to keep sign-in and device selected and
		/// raises RaceInfoSaveRequest.
		/// </summary>
		public void PrepareForSavingRaceInfo( GuideInteraction guideInteraction, bool saveAfterGhostSave, bool saveAfterGhostSavePreparation)
		{
			SaveRequestFromGhostPage = saveAfterGhostSave;
			SaveRequestPreparationGhostPage = saveAfterGhostSavePreparation;
			
			if (RaceInfoAvailable)
			{
				if (!guideInteraction.validSignIn)
				{
				    if (!guideInteraction.saveRacingWarningDisplayed)
				    {
				        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing Info", "Please sign in before entering the racing menu in order to load or save racing times or ghost files", MessageBoxIcon.Warning));
				        guideInteraction.saveRacingWarningDisplayed = true;
				    }
				}
				else
				{
					if (!guideInteraction.validDevice)
					{
			            if (!guideInteraction.saveRacingWarningDisplayed)
			            {
					            guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing Info", "Please select a storage device before entering the racing menu in order to load or save racing times or ghost files",MessageBoxIcon.Warning));
					            guideInteraction.saveRacingWarningDisplayed = true;
					    }
					}
					else
					{
						guideInteraction.EnsureSignIn(new GuideMessageInfo( guideInteraction.playerIndex, Properties.Strings.SavingReplay, Properties.Strings.SignInToSaveReplay, MessageBoxIcon.Error));
						guideInteraction.EnsureDeviceSelected(new GuideMessageInfo( guideInteraction.playerIndex, Properties.Strings.SavingReplay, Properties.Strings.SelStorageToSaveReplay, MessageBoxIcon.Error ));
					    RaceInfoSaveRequest = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Raises RaceInfoLoadRequest on every path, even without sign-in, and clears
		/// RaceInfoAvailable when sign-in or a device is missing. The sign-in warning is shown
		/// once, but the device warning is added on every call that reaches it.
		/// </summary>
		public void PrepareForLoadingRaceInfo(GuideInteraction guideInteraction)
		{
			if (!guideInteraction.validSignIn)
			{
				RaceInfoAvailable = false;
			    if (!guideInteraction.saveRacingWarningDisplayed)
			    {
			        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing Info", "Please sign in before entering the racing menu in order to load or save racing times or ghost files", MessageBoxIcon.Warning));
			        guideInteraction.saveRacingWarningDisplayed = true;
			    }
			}
			else
			{
				if (!guideInteraction.validDevice)
				{
					RaceInfoAvailable = false;
					guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing Info", "Please select a storage device before entering the racing menu in order to load or save racing times or ghost files",MessageBoxIcon.Warning));
					guideInteraction.saveRacingWarningDisplayed = true;
				}
				else
				{
					guideInteraction.EnsureSignIn(new GuideMessageInfo( guideInteraction.playerIndex, "Racing Info", "Please sign in before entering the racing menu in order to load or save racing times or ghost files", MessageBoxIcon.Error));
					guideInteraction.EnsureDeviceSelected(new GuideMessageInfo( guideInteraction.playerIndex, "Racing Info", "Please select a storage device before entering the racing menu in order to load or save racing times or ghost files", MessageBoxIcon.Error ));
				}
			}
			RaceInfoLoadRequest = true;
		}
		
		/// <summary>
		/// Returns true only when GhostInfo was fully written. Any failure is reported through a
		/// guide message and returns false. The gamer check at the top re-arms the sign-in warning
		/// after a sign-out.
		/// </summary>
		public bool SaveRaceInfo(GuideInteraction guideInteraction)
		{
			bool returnValue = false;
			
			if (guideInteraction.gamer != null)
			{
                lastValidGamer = guideInteraction.gamer.Gamertag;
			}
			else
			{
				if (lastValidGamer != String.Empty)
				{
					guideInteraction.saveRacingWarningDisplayed = false;
					lastValidGamer = String.Empty;
				}
			}
			if (guideInteraction.readyToSave)
			{
			    if (guideInteraction.storageDevice.IsConnected)
			    {
			        string filename = "GhostInfo";
			        try
			        {
			            tempFileDevice = guideInteraction.storageDevice;
                        storageName = guideInteraction.storageName;

                        // Begin, wait on the handle, then End turns the asynchronous container
                        // open into a blocking call on the calling thread.
                        IAsyncResult tempResult = guideInteraction.storageDevice.BeginOpenContainer(guideInteraction.storageName, null, null);
                        tempResult.AsyncWaitHandle.WaitOne();
                        StorageContainer container = guideInteraction.storageDevice.EndOpenContainer(tempResult);
                        tempResult.AsyncWaitHandle.Close();

                        // CreateFile replaces any existing GhostInfo, so the file always holds the
                        // complete current arrays for every track.
                        Stream stream = container.CreateFile(filename);
                        BinaryWriter writer = new BinaryWriter(stream);
                        returnValue = WriteGhostInfo(ref writer);
                        stream.Close();
                        stream = null;
                        container.Dispose();
                        container = null;

                        if (!returnValue)
                        {
                            guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.WritingRacingInfo, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                        }
			        }
			        catch
			        {
			            guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.WritingRacingInfo, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
			        }
			    }
			    else
			    {
			        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.WritingRacingInfo, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
			    }
			}
			else
			{
				if (!guideInteraction.validSignIn)
				{
				    if (!guideInteraction.saveRacingWarningDisplayed)
				    {
				        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing Info", "Please sign in to load or save racing times or ghost files", MessageBoxIcon.Warning));
				        guideInteraction.saveRacingWarningDisplayed = true;
				    }	
				}
				else if (!guideInteraction.validDevice)
				{
					guideInteraction.EnsureDeviceSelected(new GuideMessageInfo( guideInteraction.playerIndex, Properties.Strings.WritingRacingInfo, Properties.Strings.SelectStorageSettings, MessageBoxIcon.Warning) );
				}
			}
			return returnValue;
		}
		
		/// <summary>
		/// Returns true after a full read, and also when no GhostInfo exists yet, in which case the
		/// arrays are reset to defaults. When readyToLoad is false, it returns false without any
		/// message.
		/// </summary>
		public bool LoadRaceInfo(GuideInteraction guideInteraction)
		{
			bool returnValue = false;
			if (guideInteraction.readyToLoad)
			{
			    if (guideInteraction.storageDevice.IsConnected)
			    {
			        string filename = "GhostInfo";
			        try//open all files and read data
			        {
			            tempFileDevice = guideInteraction.storageDevice;
                        storageName = guideInteraction.storageName;

                        IAsyncResult tempResult = guideInteraction.storageDevice.BeginOpenContainer(guideInteraction.storageName, null, null);
                        tempResult.AsyncWaitHandle.WaitOne();
                        StorageContainer container = guideInteraction.storageDevice.EndOpenContainer(tempResult);
                        tempResult.AsyncWaitHandle.Close();

			            if (container.FileExists(filename))
			            {
			                Stream stream = container.OpenFile(filename, FileMode.Open);
			                BinaryReader reader = new BinaryReader(stream);
                            // On a failed read, tracks already read keep their new values and
                            // later tracks keep their old ones.
                            returnValue = ReadGhostInfo(ref reader);
			                if (!returnValue)
			                {
			                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.LoadingRacingInfo, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
			                }
			                stream.Close();
			            }
			            else
			            {
			                // A missing file is a valid first-run state rather than an error: the
			                // defaults stand in as loaded data.
			                ResetRaceInfo();
			                returnValue = true;
			            }
			            container.Dispose();
			        }
			        catch
			        {
			            guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.LoadingRacingInfo, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
			        }
			    }
			    else
			    {
			        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.LoadingRacingInfo, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
			    }
			}
			return returnValue;
		}
		
        /// <summary>
        /// Writes one record per track: name, availability, start position, winning time, record
        /// holder, record time. The order must match ReadGhostInfo exactly. Any exception, such as
        /// BinaryWriter rejecting a null string, turns into a false return.
        /// </summary>
        private bool WriteGhostInfo( ref BinaryWriter writer )
        {
			bool writingError = false;
			try
			{
				for (int trackNo = 0; trackNo < maxTracks; trackNo++)
				{
					writer.Write(ghostName[trackNo]);
					writer.Write(ghostAvailable[trackNo]);
					writer.Write(ghostStartPos[trackNo]);
					writer.Write(ghostWinningTime[trackNo]);

					writer.Write(trackRecordHolder[trackNo]);
					writer.Write(trackRecordTime[trackNo]);
				}
			}
			catch (Exception)
			{
				writingError = true;
			}
			return !writingError;
        }
		
        /// <summary>
        /// Reads the records in the same order WriteGhostInfo writes them. A short or damaged file
        /// throws partway through, which is caught and returned as false, leaving the arrays partly
        /// updated.
        /// </summary>
        private bool ReadGhostInfo(ref BinaryReader reader)
        {
			bool readingError = false;
			try
			{
				for (int trackNo = 0; trackNo < maxTracks; trackNo++)
				{
					ghostName[trackNo] = reader.ReadString();
					ghostAvailable[trackNo] = reader.ReadBoolean();
					ghostStartPos[trackNo] = reader.ReadInt32();
					ghostWinningTime[trackNo] = reader.ReadInt32();

					trackRecordHolder[trackNo] = reader.ReadString();
					trackRecordTime[trackNo] = reader.ReadInt32();
				}
			}
			catch (Exception)
			{
				readingError = true;
			}
			return !readingError;
        }



		/// <summary>
		/// Starts a ghost save for the current track and returns at once. The caller then polls
		/// CheckSavingFinished each frame while savingActive is true. Unlike LoadGhost, this does
		/// not check validSignIn.
		/// </summary>
		public void  SaveGhost( GuideInteraction guideInteraction, AircraftObject aircraft )
		{
            aircraftToSave = aircraft;


            if (guideInteraction.storageDevice != null)
            {
                if (guideInteraction.storageDevice.IsConnected)
                {
					// Flips the stored start position, so 0 becomes 1 and 1 becomes 0. The new
					// value only reaches storage if BackgroundSave gets as far as rewriting
					// GhostInfo.
					if (ghostStartPos[currentTrack] == 0)
					{
						ghostStartPos[currentTrack] = 1;
					}
					else
					{
						ghostStartPos[currentTrack] = 0;
					}
         

                    tempFileDevice = guideInteraction.storageDevice;
                    storageName = guideInteraction.storageName;
                    filename = currentTrack.ToString() + "_ghost";


                    savingActive = true;
                    savingFinished = false;
                    savingOK = true;
                    BackgroundFileAction = new Thread(BackgroundSave);
                    BackgroundFileAction.Start();
                }
                else
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.SavingGhost, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
            else
            {
                guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.SavingGhost, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
            }
		}

        /// <summary>
        /// Runs on the worker thread. It writes the replay region to "&lt;track&gt;_ghost", and
        /// only on success marks the ghost available and rewrites GhostInfo with every track's
        /// data. The finally block guarantees the poll sees completion even after an exception.
        /// </summary>
        private void BackgroundSave()
        {
            fileProgress = 0;
            savingOK = true;
            try
            {
                try
                {
                    IAsyncResult tempResult = tempFileDevice.BeginOpenContainer(storageName, null, null);
                    tempResult.AsyncWaitHandle.WaitOne();
                    StorageContainer container = tempFileDevice.EndOpenContainer(tempResult);
                    tempResult.AsyncWaitHandle.Close();

                    Stream stream = container.CreateFile(filename);
                    BinaryWriter writer = new BinaryWriter(stream);

                    aircraftToSave.replay.fileProgress = 0;
                    bool returnValue = aircraftToSave.replay.SaveReplayRegion(ref writer, false);

                    fileProgress = aircraftToSave.replay.fileProgress;
                    if (returnValue)
                    {
                        try
                        {
                            writer.Close();
                            stream.Close();

                            ghostAvailable[currentTrack] = true;
                            // From here filename names the info file, so it no longer holds the
                            // ghost file name after a save.
                            filename = "GhostInfo";
                            stream = container.CreateFile(filename);
                            writer = new BinaryWriter(stream);
                            if (!WriteGhostInfo(ref writer))
                            {
                                savingOK = false;
                            }
                            writer.Close();
                            stream.Close();
                        }
                        catch
                        {
                            savingOK = false;
                        }
                    }
                    else
                    {
                        savingOK = false;
                        try
                        {
                            writer.Close();
                            stream.Close();
                        }
                        catch
                        {
                        }
                    }
                    container.Dispose();
                }
                catch
                {
                    savingOK = false;
                }
            }
            finally
            {
                savingFinished = true;
            }
        }

        /// <summary>
        /// Call this each frame while savingActive is true. It mirrors the replay's progress for
        /// display, and on completion clears the busy state and reports a failed save once.
        /// </summary>
        public void CheckSavingFinished(ref GuideInteraction guideInteraction)
        {
            fileProgress = aircraftToSave.replay.fileProgress;
            if (savingFinished)
            {
                fileProgress = 0;
                savingActive = false;
                savingFinished = false;

                if (!savingOK)
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing: Save Ghost", Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
        }

		/// <summary>
		/// The ghost's name becomes remotePlayerName before any check, so even a load that is
		/// refused or fails changes it. Loading requires sign-in and a connected device and runs on
		/// a worker thread that CheckLoadingFinished polls.
		/// </summary>
		public void LoadGhost(GuideInteraction guideInteraction, AircraftObject aircraft)
		{
            remotePlayerName = ghostName[ currentTrack];
            aircraftToSave = aircraft;


            if (guideInteraction.validSignIn)
            {
                if (guideInteraction.storageDevice != null)
                {
                    if (guideInteraction.storageDevice.IsConnected)
                    {
                        tempFileDevice = guideInteraction.storageDevice;
                        storageName = guideInteraction.storageName;
                        filename = currentTrack.ToString() + "_ghost";


                        loadingActive = true;
                        loadingFinished = false;
                        loadingOK = true;
                        BackgroundFileAction = new Thread(BackgroundLoad);
                        BackgroundFileAction.Start();
                    }
                    else
                    {
                        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing: Load Ghost", Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                    }
                }
                else
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing: Load Ghost", Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
            else
            {
                guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing: Load Ghost", "Please sign in before entering the racing menu in order to load or save racing times or ghost files", MessageBoxIcon.Error));
            }
		}

        /// <summary>
        /// Runs on the worker thread and fills the aircraft's replay from "&lt;track&gt;_ghost". A
        /// missing file makes OpenFile throw, which is caught and ends with loadingOK false.
        /// </summary>
        private void BackgroundLoad()
        {
            fileProgress = 0;
            loadingOK = true;
            try
            {
                try
                {
                    IAsyncResult tempResult = tempFileDevice.BeginOpenContainer(storageName, null, null);
                    tempResult.AsyncWaitHandle.WaitOne();
                    StorageContainer container = tempFileDevice.EndOpenContainer(tempResult);
                    tempResult.AsyncWaitHandle.Close();

                    Stream stream = container.OpenFile(filename, FileMode.Open);
                    BinaryReader reader = new BinaryReader(stream);
                    loadingOK = aircraftToSave.replay.ReadReplayRegion(ref reader, false);
                    fileProgress = aircraftToSave.replay.fileProgress;
                    stream.Close();
                    container.Dispose();
                }
                catch
                {
                    loadingOK = false;
                }
            }
            finally
            {
                loadingFinished = true;
            }
        }

        /// <summary>
        /// Same polling pattern as CheckSavingFinished. When the load has failed, the message
        /// suggests racing against time to create a new ghost.
        /// </summary>
        public void CheckLoadingFinished(ref GuideInteraction guideInteraction)
        {
            fileProgress = aircraftToSave.replay.fileProgress;
            if (loadingFinished)
            {
                fileProgress = 0;
                loadingActive = false;
                loadingFinished = false;
                if (!loadingOK)
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Racing: Load Ghost", "The ghost file could not be loaded. Please ensure the storage device is properly connected. If so, please race against time to save a new ghost.", MessageBoxIcon.Error));
                }
            }
        }

    }
}
