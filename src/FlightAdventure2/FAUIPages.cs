/*
 * Two end-of-race menu pages and a container that holds every UI page, so pages can reach each
 * other when they switch. The ghost page saves in stages: it prepares the race info with a
 * placeholder ghost entry for the current track. Once that step reports success, it records the
 * player's name, start position and time and calls SaveGhost. It then polls the save each frame
 * while showing a spinner and progress bar. When the save succeeds, it writes the real ghost entry
 * and prepares the race info again. The replay page resets the replay save page's flags, prepares
 * the aircraft's replay and switches to that page. Both pages check the sign-in state and storage
 * device every frame and leave racing through ExitRace.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;

namespace FlightAdventure2
{
	/// <summary>
	/// Its state moves in this order: option menu, step one pending (savingInfoStep1Started), ghost
	/// file saving (savingGhostActive), then result screen (savingGhostDone). InitVariables returns
	/// it to the menu state.
	/// </summary>
	public class UIPageRacingMenuEndRaceGhostOptions: UIPage
	{
		//non-drawing-related variables
		public UserSettings settings;
		public Multiplayer multiplayer;
		public Racing racing;
		public GuideInteraction guide;
		public AircraftObject aircraft, opponentAircraft;
		// menugrafik
		public int settingsMenuRacingIndex = 0;
		/// <summary>
		/// Recomputed on every menu frame from opponentGhostAvailable: 1 without an opponent ghost,
		/// 2 with one.
		/// </summary>
		private int settingsMenuRacingEntries = 2;

		/// <summary>
		/// Decides whether Draw shows the second row and whether the cursor may reach it.
		/// </summary>
		public bool opponentGhostAvailable = false;

		//Ghost Saving
		public bool savingGhostActive = false;
		public bool savingGhostDone = false;
		/// <summary>
		/// Replaced by the local player's name only when step one succeeds, so the default never
		/// reaches the track slot on that path.
		/// </summary>
		private string ghostname="menughostname";
		private int ghostPos = 0;
		/// <summary>
		/// Keeps 0 when the player did not finish or gave up. Otherwise it holds the first-place
		/// time for a win and the second-place time for a loss.
		/// </summary>
		private int ghostTime = 0;

		public bool savingInfoDone = false;
		public bool savingInfoStep1Started = false;
		/// <summary>
		/// Update only reads this flag and savingInfoStep1Success; it never sets them. While
		/// savingInfoStep1Started is true and this flag stays false, Update does nothing else.
		/// </summary>
		public bool savingInfoStep1Done = false;
		public bool savingInfoStep1Success = false;

		public override void InitVariables()
		{
			base.InitVariables();
			savingGhostActive = false;
			savingGhostDone = false;
			ghostname="menughostname";
			ghostPos = 0;
			ghostTime = 0;

			savingInfoDone = false;
			savingInfoStep1Started = false;
			savingInfoStep1Done = false;
			savingInfoStep1Success = false;
		}

		public override bool SwitchToMultiplayerPossible() {
			return false;
		}

		public override void Update (GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
		{
			base.Update (gameTime, gamepad, pageContainer);

			// Forces a redraw every frame, because Draw advances the spinner angle and the
			// progress bar only when it runs.
			redrawRequired = true;

			//if step 1 is done, check it, if success, then go on
			if (savingInfoStep1Started)
			{
				if (savingInfoStep1Done)
				{
					if (savingInfoStep1Success)
					{
						// These values are captured before SaveGhost starts, and they are written
						// to the track slot only after the save reports savingOK.
						ghostname = racing.localPlayerName;
						ghostPos = racing.localPlayerStartPosition;
						if (racing.localPlayerFinishes())
						{
							if (racing.localPlayerWins()) {ghostTime = racing.firstPlaceTime;}
							else if (!racing.localPlayerGaveUp()){ghostTime = racing.SecondPlaceTime;}
						}
						racing.SaveGhost(guide, aircraft);
						// On the next frame the outer if/else sends control to the saving branch,
						// which polls CheckSavingFinished.
						savingGhostActive = true;
					}
					else 
					{
						// On failure the track slot keeps the placeholder from the A press: not
						// available, with zero time and start position.
						guide.AddMessage(new GuideMessageInfo(guide.playerIndex,"Racing","Ghost saving could not be completed.",MessageBoxIcon.Error));
						nextUIPage = pageContainer.UIPageRacingMenuEndRace;
						nextPageRequest = true;
						turnLeft = false;
					}
					// Clearing the flag lets the next frames fall through to the menu or saving
					// branches. Without it, this block would rerun SaveGhost every frame.
					savingInfoStep1Started = false;
				}
			}
						else
			if (!savingGhostActive)
			{
				// Sign-in and device checks run only when no step is pending and no ghost file is
				// being written, so an exit cannot cut into a save.
				if ((guide.gamerSignedOff)||(guide.gamerSwitch))
				{
					racing.RaceInfoAvailable = false;
					guide.AddMessage(new GuideMessageInfo(guide.playerIndex,"Racing","For racing, please stay signed in with a valid device connected.",MessageBoxIcon.Error));
					ExitRace(pageContainer);
				}
				else 
				if (guide.gamerNewSignIn)
				{
					racing.RaceInfoAvailable = false;
					guide.AddMessage(new GuideMessageInfo(guide.playerIndex,"Racing - new sign in","Please select racing again to load your personal racing data.",MessageBoxIcon.Warning));
					ExitRace(pageContainer);
				}

				// The branches above already set RaceInfoAvailable to false, so this check cannot
				// post a second message in the same frame they fire.
				if ( (racing.RaceInfoAvailable) && (! guide.validDevice ) )
				{
					racing.RaceInfoAvailable = false;
					guide.AddMessage(new GuideMessageInfo(guide.playerIndex,"Racing","For racing, please stay signed in with a valid device connected.",MessageBoxIcon.Warning));
					ExitRace(pageContainer);
				}
				//save ghost -finished- page
				if (savingGhostDone)
				{
					// On the result screen, B is the only input that is handled.
					if (gamepad.BSingle)
					{
						//back to racing results page (replay options)
						nextUIPage = pageContainer.UIPageRacingMenuEndRace;
						nextPageRequest = true;
						turnLeft = false;
					}
				}
				else
				{
					//all the options available
					//adjust number of options if no ghost of opponent exists
					if (!opponentGhostAvailable)
					{
						settingsMenuRacingEntries = 1;
						// Keeps the cursor on an existing row. For example, index 1 with the
						// opponent ghost gone becomes 0, so Draw's mainMenuYs[index + 3] points at
						// row 3 and not at the hidden row 4.
						if (settingsMenuRacingIndex > 0) settingsMenuRacingIndex = 0;
					}
					else
					{
						settingsMenuRacingEntries = 2;
					}
						
					if (gamepad.downSingle) settingsMenuRacingIndex = NextOption(true,settingsMenuRacingIndex,settingsMenuRacingEntries);
					if (gamepad.upSingle)	settingsMenuRacingIndex = NextOption(false,settingsMenuRacingIndex,settingsMenuRacingEntries);

					if (gamepad.BSingle)
					{
						//back to racing results page (with replay and ghost options)
						nextUIPage = pageContainer.UIPageRacingMenuEndRace;
						nextPageRequest = true;
						turnLeft = false;
					}
						
					if (gamepad.ASingle)
					{
						switch (settingsMenuRacingIndex)
						{
							case 0: //save my ghost
								savingInfoStep1Started = true;
								// Marks the track slot as not available and fills it with
								// placeholder values before the race info is prepared, so a failed
								// save leaves no stale ghost marked available.
								racing.ghostAvailable[racing.currentTrack] = false;
								racing.ghostName[racing.currentTrack] = "RaceInfoPrep";
								racing.ghostWinningTime[racing.currentTrack] = 0;
								racing.ghostStartPos[racing.currentTrack] = 0;
								racing.PrepareForSavingRaceInfo(guide,true,true);
								break;
							case 1: //save opponent ghost 
								break;

						}
					}

				}
			}
			else //currently saving ghost...
			{

				//update savingGhostActive;                
				racing.CheckSavingFinished(ref guide);
				// savingGhostDone is set whether or not the save succeeded, and Draw picks its
				// message from racing.savingOK.
				if (!racing.savingActive)
				{
					savingGhostActive = false;
					savingGhostDone = true;
					if (racing.savingOK)
					{
						racing.ghostAvailable[racing.currentTrack] = true;
						racing.ghostName[racing.currentTrack] = ghostname;
						racing.ghostWinningTime[racing.currentTrack] = ghostTime;
						racing.ghostStartPos[racing.currentTrack] = ghostPos;
						// The race info is prepared a second time, now with the real ghost entry
						// in place. The last argument is false here, while the first preparation
						// passed true.
						racing.PrepareForSavingRaceInfo(guide,true,false);
					}

				}
			}
		}

		/// <summary>
		/// Resets the racing flags, the give-up flags, the multiplayer racing info and the lobby
		/// page's flags before it sets exitRace. Both pages call it on sign-out, on an account
		/// switch, on a new sign-in, or when race info exists but the device is no longer valid.
		/// </summary>
		private void ExitRace(UIPageContainer pageContainer)
		{
			racing.ResetMultiplayerFlags();
			racing.ResetMultiplayerGiveUpFlags();
			multiplayer.ResetRacingInfo();
			pageContainer.UIPageRacingMultiplayerLobbyStart.ResetFlags();
			exitRace = true;
		}

		/// <summary>
		/// Draws one of three screens. While savingGhostActive is true it shows the spinner and
		/// progress bar. After the save it shows the result text. Otherwise it shows the option
		/// menu with an arrow cursor.
		/// </summary>
		public override void Draw()
		{
			//generel drawings
			int x = 150;
			device.Clear(Color.DarkOliveGreen);
			DrawMainBackground();
			spriteBatch.DrawString(spriteFont, "Saving ghost track", new Vector2(10, 10), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

			if (!savingGhostActive)
			{
				if (savingGhostDone)
				{
					DrawBack();
					if (racing.savingOK)
					{
						spriteBatch.DrawString(spriteFont, "Saving ghost complete.", new Vector2(177, 188), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
					}
					else
					{
						spriteBatch.DrawString(spriteFont, "Saving ghost could not be completed.", new Vector2(60, 188), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
						spriteBatch.DrawString(spriteFont, "Please ensure your storage device", new Vector2(60, 228), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
						spriteBatch.DrawString(spriteFont, "is connected properly.", new Vector2(60, 268), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);		
					}
				}
				else
				{

					DrawSelectAndBack();
					spriteBatch.DrawString(spriteFont, "Save my flight as ghost", new Vector2(x, mainMenuYs[3]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
					if (opponentGhostAvailable)
					{
						spriteBatch.DrawString(spriteFont, "Save opponent flight as ghost", new Vector2(x, mainMenuYs[4]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
					}

					// The cursor row follows the option rows: index 0 draws beside mainMenuYs[3]
					// and index 1 beside mainMenuYs[4], with the arrow placed 35 px left of the
					// text and 4 px lower.
					Rectangle s = new Rectangle(x - 35, mainMenuYs[settingsMenuRacingIndex + 3] + 4, 30, 30);
					spriteBatch.Draw(texture, s, ReplayArrowGreen, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);
				}
			}
			else
			{
				// The angle grows by one degree per drawn frame and wraps after 360. For example,
				// 361 becomes 1, so the spinner turns one full circle every 360 frames.
				loadingAngle++;
				if (loadingAngle > 360)
				{
					loadingAngle -= 360;
				}
				// A black copy at half alpha, offset by 12 px right and down, acts as a drop
				// shadow under the dial drawn next.
				spriteBatch.Draw(texture, new Rectangle(512, 342, Convert.ToInt32(size), Convert.ToInt32(size)), HeadingBaseOrigin, new Color(Color.Black.R, Color.Black.G, Color.Black.B, 0.5f), 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.3f);
				spriteBatch.Draw(texture, new Rectangle(500, 330, Convert.ToInt32(size), Convert.ToInt32(size)), HeadingBaseOrigin, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.2f);
				// The needle is rotated by loadingAngle around the texture point (89, 90) and
				// placed 76 and 75 px inside the dial.
				spriteBatch.Draw(texture, new Rectangle(Convert.ToInt32(76) + 500, Convert.ToInt32(75) + 330, Convert.ToInt32(size), Convert.ToInt32(size)), HeadingDigitOrigin, Color.White, MathHelper.ToRadians(loadingAngle), new Vector2(89, 90), SpriteEffects.None, 0.1f);
				spriteBatch.Draw(texture, new Rectangle(Convert.ToInt32(3) + 500, Convert.ToInt32(-1) + 330, Convert.ToInt32(size), Convert.ToInt32(size)), HeadingTopOrigin, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);
				spriteBatch.DrawString(spriteFont, "please wait...", new Vector2(235, 190), Color.Goldenrod, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

				//draw progress bar
				int progressWidth = Convert.ToInt32(600 * racing.fileProgress);
				// The two checks skip a zero-width green segment at 0 and a zero-width grey
				// segment at 1.
				if (racing.fileProgress > 0)
				{
					spriteBatch.Draw(texture, new Rectangle(39, 254, progressWidth, 30), ReplayRegionGreen, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.5f);
				}
				if (racing.fileProgress < 1)
				{
					spriteBatch.Draw(texture, new Rectangle(39 + progressWidth, 254, 600 - progressWidth, 30), ReplayRegionGrey, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.5f);
				}
				spriteBatch.Draw(texture, new Rectangle(39 + progressWidth - 2, 248, ReplayRegionPointer.Width, ReplayRegionPointer.Height), ReplayRegionPointer, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);

			}

		}

	}



	/// <summary>
	/// A one-entry menu that hands off to the replay save page. It shares the sign-in and device
	/// checks and the ExitRace path of the ghost page, but it has no saving states of its own.
	/// </summary>
	public class UIPageRacingMenuEndRaceReplayOptions: UIPage
	{
		//non-drawing-related variables
		public UserSettings settings;
		public Multiplayer multiplayer;
		public Racing racing;
		public GuideInteraction guide;
		public AircraftObject aircraft, opponentAircraft;
		// menugrafik
		public int settingsMenuRacingIndex = 0;
		/// <summary>
		/// Fixed at 1, so the cursor stays on the single replay row.
		/// </summary>
		private int settingsMenuRacingEntries = 1;

		public override void InitVariables()
		{
			base.InitVariables();
		}

		public override bool SwitchToMultiplayerPossible() {
			return false;
		}

		public override void Update (GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
		{
			base.Update (gameTime, gamepad, pageContainer);

			redrawRequired = true;

			if ((guide.gamerSignedOff)||(guide.gamerSwitch))
			{
				racing.RaceInfoAvailable = false;
				guide.AddMessage(new GuideMessageInfo(guide.playerIndex,"Racing","For racing, please stay signed in with a valid device connected.",MessageBoxIcon.Error));
				ExitRace(pageContainer);
			}
			else 
				if (guide.gamerNewSignIn)
				{
					racing.RaceInfoAvailable = false;
					guide.AddMessage(new GuideMessageInfo(guide.playerIndex,"Racing - new sign in","Please select racing again to load your personal racing data.",MessageBoxIcon.Warning));
					ExitRace(pageContainer);
				}

			// This runs even after an exit above. It cannot fire twice, because those branches
			// already cleared RaceInfoAvailable.
			if ( (racing.RaceInfoAvailable) && (! guide.validDevice ) )
			{
				racing.RaceInfoAvailable = false;
				guide.AddMessage(new GuideMessageInfo(guide.playerIndex,"Racing","For racing, please stay signed in with a valid device connected.",MessageBoxIcon.Warning));
				ExitRace(pageContainer);
			}
			//all the options available
					
			if (gamepad.downSingle) settingsMenuRacingIndex = NextOption(true,settingsMenuRacingIndex,settingsMenuRacingEntries);
			if (gamepad.upSingle)	settingsMenuRacingIndex = NextOption(false,settingsMenuRacingIndex,settingsMenuRacingEntries);

			if (gamepad.BSingle) //back to race results
			{
				nextUIPage = pageContainer.UIPageRacingMenuEndRace;
				nextPageRequest = true;
				turnLeft = false;
			}

			if (gamepad.ASingle)
			{
				switch (settingsMenuRacingIndex)
				{
					case 0: //save my replay
						// The save page's status flags are cleared before the switch, so it starts
						// with no file list, no failure and no finished save from an earlier
						// visit. previousMenuWasReplayPage is set to false because this page is
						// not the replay menu.
						pageContainer.UIPageReplayMenuSave.previousMenuWasReplayPage = false;
						pageContainer.UIPageReplayMenuSave.fileDescriptionsAvailable = false;
						pageContainer.UIPageReplayMenuSave.userFailedToLogIn = false;
						pageContainer.UIPageReplayMenuSave.userFailedToSelectStorage = false;
						pageContainer.UIPageReplayMenuSave.savingFinished = false;
						pageContainer.UIPageReplayMenuSave.savingSuccess = false;
						aircraft.replay.PrepareForSaving(guide);
						nextUIPage = pageContainer.UIPageReplayMenuSave;
						nextPageRequest = true;
						// Forward navigation sets turnLeft to true, while the B path back to the
						// results page sets it to false.
						turnLeft = true;
						break;
				}
			}
						
		}

		private void ExitRace(UIPageContainer pageContainer)
		{
			racing.ResetMultiplayerFlags();
			racing.ResetMultiplayerGiveUpFlags();
			multiplayer.ResetRacingInfo();
			pageContainer.UIPageRacingMultiplayerLobbyStart.ResetFlags();
			exitRace = true;
		}

		public override void Draw()
		{
			//generel drawings
			int x = 150;
			device.Clear(Color.DarkOliveGreen);
			DrawMainBackground();
			spriteBatch.DrawString(spriteFont, "Saving race as replay", new Vector2(10, 10), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

			DrawSelectAndBack();
			spriteBatch.DrawString(spriteFont, "Save last race as a replay", new Vector2(x, mainMenuYs[3]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

			// With a single entry the index stays 0, so the arrow always sits beside
			// mainMenuYs[3].
			Rectangle s = new Rectangle(x - 35, mainMenuYs[settingsMenuRacingIndex + 3] + 4, 30, 30);
			spriteBatch.Draw(texture, s, ReplayArrowGreen, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);

		}

	}


	/// <summary>
	/// Holds one instance of each page. Pages pick their next page from it through nextUIPage and
	/// reach sibling pages through it, as both pages here do with UIPageReplayMenuSave and
	/// UIPageRacingMultiplayerLobbyStart.
	/// </summary>
	public class UIPageContainer
	{
        public UIPageTitlePicture UIPageTitle;
        public UIPageMainMenu UIPageMain;
        public UIPageInstructionsOptionsMenu UIPageInstructionsOptionsMenu;
        public UIPageSalesMenu UIPageSalesMenu;
        public UIPageCredits UIPageCredits;
        public UIPageInstructions UIPageInstructions;
        public UIPageInstructionsCredits UIPageInstructionsCredits;
        public UIPageTips UIPageTips;
        public UIPageMissingPartsInfo UIPageMissingPartsInfo;
        public UIPageOptionsMenu UIPageOptionsMenu;
        public UIPageAircraftMenu UIPageAircraft;
        public UIPageAircraftMenuSeat UIPageAircraftMenuSeat;
        public UIPageAircraftMenuVisibility UIPageAircraftMenuVisibility;
        public UIPageSoundMenu UIPageSoundMenu;
        public UIPageSoundMenuEffects UIPageSoundMenuEffects;
        public UIPageSoundMenuMusic UIPageSoundMenuMusic;
        public UIPageReplayMenu UIPageReplayMenu;
        public UIPageReplayMenuSave UIPageReplayMenuSave;
        public UIPageReplayMenuLoad UIPageReplayMenuLoad;
        public UIPageReplayMenuReplayRegion UIPageReplayMenuReplayRegion;
        public UIPageRacingMenu UIPageRacingMenu;
        public UIPageRacingMenuSelectTrack UIPageRacingMenuSelectTrack;
        public UIPageRacingMenuGhost UIPageRacingMenuGhost;
        public UIPageRacingMenuGhostOptions UIPageRacingMenuGhostOptions;
        public UIPageRacingMultiplayerLobbyStart UIPageRacingMultiplayerLobbyStart;
        public UIPageRacingMenuEndRace UIPageRacingMenuEndRace;
        public UIPageRacingMenuEndRaceGhostOptions UIPageRacingMenuEndRaceGhostOptions;
        public UIPageRacingMenuEndRaceReplayOptions UIPageRacingMenuEndRaceReplayOptions;
        public UIPageMultiplayer UIPageMultiplayer;
        public UIPageTesting UIPageTesting;
    }
}
