/*
 * UIPage is the base for menu pages: it holds the drawing resources handed to Init, a set of
 * public request flags that subclasses raise, and source rectangles into one shared texture. Init
 * must run before any Draw helper, because every helper draws through spriteBatch, texture and
 * spriteFont without null checks. Each base Update clears all request flags, so a flag raised
 * during one frame stays set only until the next base Update call. The Draw helpers place button
 * icons and their labels at fixed screen positions, and NextOption wraps a menu index for cycling
 * through entries.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace FlightAdventure2
{
    public class UIPage
    {
        public float xCorr = 0.0f;
        public float yCorr = 0.0f;
        public float zCorr = 0.0f;

        internal int loadingAngle = 0;
        internal float size = 150;
        public bool isDemoVersion = true;
        public bool testingEnabled = false;
        /// <summary>
        /// Raised together with nextUIPage, which names the page to switch to; cleared again by the
        /// base Update.
        /// </summary>
        public bool nextPageRequest;
        /// <summary>
        /// Set by the base Update whenever a single-step direction press arrives, so a page can
        /// repaint after its selection moves.
        /// </summary>
        public bool redrawRequired;
 
        /// <summary>
        /// Travels with page switches: DoJoinSessionSwitch sets it true, while the sign-in checks
        /// set it false before returning to the main page.
        /// </summary>
        public bool turnLeft;
        public bool closeUI;
        public bool exitGame;
        public bool exitMenus;
        public bool resetFlight;
        public bool resetBothAircraft;
        public bool startRace;
        public bool startReplay;
        public bool exitRace;
        public bool goToMarketplace;
        public UIPage nextUIPage;

        internal SpriteBatch spriteBatch;
        internal SpriteFont spriteFont;
        internal Microsoft.Xna.Framework.Graphics.Texture2D texture;
        internal GraphicsDevice device;

        /// <summary>
        /// Source rectangles inside the texture passed to Init; each Draw helper copies one of
        /// these sub-images to the screen.
        /// </summary>
        internal static Rectangle A = new Rectangle(81, 890, 78, 80);
        internal static Rectangle B = new Rectangle(241, 890, 78, 80);
        internal static Rectangle X = new Rectangle(1, 890, 78, 80);
        internal static Rectangle Y = new Rectangle(161, 890, 78, 80);
        internal static Rectangle ReplayArrowGreen = new Rectangle(235, 724, 50, 46);
        internal static Rectangle ReplayArrowRed = new Rectangle(235, 771, 50, 46);
        internal static Rectangle DigitalPad = new Rectangle(677, 921, 95, 95);
        internal static Rectangle LeftBumper = new Rectangle(785, 846, 112, 48);
        internal static Rectangle RightBumper = new Rectangle(674, 846, 112, 48);
        internal static Rectangle HeadingBaseOrigin = new Rectangle(0, 534, 178, 178);
        internal static Rectangle HeadingDigitOrigin = new Rectangle(180, 534, 178, 178);
        internal static Rectangle HeadingTopOrigin = new Rectangle(360, 534, 178, 178);
        internal static Rectangle Start = new Rectangle(404, 879, 84, 79);
        internal static Rectangle Back = new Rectangle(321, 879, 81, 79);
        internal static Rectangle LeftTrigger = new Rectangle(578, 845, 86, 169);
        internal static Rectangle RightTrigger = new Rectangle(490, 845, 86, 169);
        internal static Rectangle LeftStick = new Rectangle(924, 917, 80, 82);
        internal static Rectangle FastBackward = new Rectangle(317, 729, 31, 32);
        internal static Rectangle FastForward = new Rectangle(364, 729, 31, 32);
        internal static Rectangle ReplayOptionPointer = new Rectangle(114, 730, 30, 31);
        internal static Rectangle ReplayRegionGrey = new Rectangle(23, 734, 24, 24);
        internal static Rectangle ReplayRegionGreen = new Rectangle(23, 780, 24, 24);
        internal static Rectangle ReplayRegionArrowGreen = new Rectangle(68, 733, 32, 30);
        internal static Rectangle ReplayRegionArrowRed = new Rectangle(68, 775, 32, 30);
        internal static Rectangle ReplayRegionPointer = new Rectangle(156, 726, 9, 42);
        internal static Rectangle ReplayBaseLightGray = new Rectangle(186, 731, 34, 34);
        internal static Rectangle ReplayBaseDarkGray = new Rectangle(186, 776, 34, 34);
        /// <summary>
        /// Screen destinations for the A and B prompt icons, drawn at 26x26; labels go 40 px to the
        /// right of the icon and 6 px above its top.
        /// </summary>
        internal static Rectangle AMainMenuSelectDest = new Rectangle(160, 465, 26, 26);
        internal static Rectangle BMainMenuBackDest = new Rectangle(400, 465, 26, 26);
        /// <summary>
        /// Nine row positions spaced 50 px apart, from 40 down to 440.
        /// </summary>
        internal static int[] mainMenuYs = new int[] { 40, 90, 140, 190, 240, 290, 340, 390, 440 };

        /// <summary>
        /// Stores shared drawing objects; every Draw helper depends on these, so call this before
        /// drawing.
        /// </summary>
        public void Init(GraphicsDevice dev, SpriteBatch sB, Texture2D tex, SpriteFont font)
        {
            this.device = dev;
            this.spriteBatch = sB;
            this.texture = tex;
            this.spriteFont = font;
        }

        /// <summary>
        /// Hook for subclasses to reset their own state; the base does nothing.
        /// </summary>
        public virtual void InitVariables()
        {
 
        }

        /// <summary>
        /// Default for pages that do not override it: instruments are not allowed.
        /// </summary>
        public virtual bool AllowInstruments()
        {
            return false;
        }

        /// <summary>
        /// Default for pages that do not override it: switching to multiplayer is allowed.
        /// </summary>
        public virtual bool SwitchToMultiplayerPossible()
        {
            return true;
        }

        /// <summary>
        /// Overrides should call this first, because it clears every request flag raised in the
        /// previous frame. nextUIPage is not reset here.
        /// </summary>
        public virtual void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
                nextPageRequest = false;
                redrawRequired = false;
                turnLeft = false;
                closeUI = false;
                exitGame = false;
                exitMenus = false;
                resetFlight = false;
                resetBothAircraft = false;
                startRace = false;
                startReplay = false;
                goToMarketplace = false;
                exitRace = false;

                // Only the single-step direction flags trigger a redraw; any other input leaves
                // redrawRequired false.
                if (gamepad.upSingle || gamepad.downSingle || gamepad.leftSingle || gamepad.rightSingle)
                {
                    redrawRequired = true;
                }
        }

        /// <summary>
        /// Puts the multiplayer page into its joining-session state before requesting it, so that
        /// page opens in join mode rather than in whatever state it last had.
        /// </summary>
        public void DoJoinSessionSwitch(UIPageContainer pageContainer)
        {
            pageContainer.UIPageMultiplayer.state = UIPageMultiplayer.UIState.joiningSession;
            nextUIPage = pageContainer.UIPageMultiplayer;
            nextPageRequest = true;
            turnLeft = true;      //turn left when cancelled --> back to game
        }

        /// <summary>
        /// Returns false and requests the main page, with a message queued on guide, when the
        /// sign-in or device state is unusable for racing. The first two branches are exclusive.
        /// The third check runs independently, but both earlier branches clear RaceInfoAvailable,
        /// so after either of them it cannot fire. Example: with gamerSignedOff true, one error
        /// message is queued and the third block is skipped. With no sign-in change,
        /// RaceInfoAvailable false and validDevice false, nothing happens and the method returns
        /// true.
        /// </summary>
        public bool CheckValidSignIn_ValidDevice(Racing race, GuideInteraction guide, UIPageContainer pageContainer)
        {
            bool returnValue = true;

            if (guide.gamerSignedOff || guide.gamerSwitch)
            {
                race.RaceInfoAvailable = false;
                guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing", "For racing, please stay signed in with a valid device connected.", MessageBoxIcon.Error));

                nextUIPage = pageContainer.UIPageMain;
                this.nextPageRequest = true;
                this.turnLeft = false;
                returnValue = false;
            }
            else if (guide.gamerNewSignIn)
            {
                race.RaceInfoAvailable = false;
                guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing - new sign in", "Please select racing again to load your personal racing data.", MessageBoxIcon.Warning));

                nextUIPage = pageContainer.UIPageMain;
                this.nextPageRequest = true;
                this.turnLeft = false;
                returnValue = false;
            }

            // Only catches a lost device while race data is loaded; this block reports a warning
            // rather than an error.
            if (race.RaceInfoAvailable && !guide.validDevice)
            {
                race.RaceInfoAvailable = false;
                guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Racing", "For racing, please stay signed in with a valid device connected.", MessageBoxIcon.Warning));

                nextUIPage = pageContainer.UIPageMain;
                this.nextPageRequest = true;
                this.turnLeft = false;
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Base pages draw nothing; subclasses override this.
        /// </summary>
        public virtual void Draw()
        {
        }

        /// <summary>
        /// Draws a 267x92 strip at x 413 on layer 1.0, then stretches a 50x50 patch over the full
        /// 680x500 area on layer 0.9.
        /// </summary>
        internal void DrawMainBackground()
        {
            spriteBatch.Draw(texture, new Rectangle(413 + Convert.ToInt32(0), Convert.ToInt32(0), 267, 92), new Rectangle(754, 681, 267, 92), Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 1.0f);
            spriteBatch.Draw(texture, new Rectangle(0, 0, 680, 500), new Rectangle(770, 555, 50, 50), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.9f);
        }

        internal void DrawSpecialMainMenuBackground()
        {
            // Trims the stretched patch by 95 px on each side, giving x 95 and width 680 - 190 =
            // 490.
            int offset = 95;
            spriteBatch.Draw(texture, new Rectangle(offset, 0, 680-2*offset, 500), new Rectangle(770, 555, 50, 50), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.9f);
        }

        /// <summary>
        /// Labels are drawn at depth 0.5 and icons at depth 0. For example, the A icon sits at
        /// (160,465) and its "Select" label at (200,459).
        /// </summary>
        internal void DrawSelectAndBack()
        {
            spriteBatch.DrawString(spriteFont, "Select", new Vector2(AMainMenuSelectDest.Left + 40, AMainMenuSelectDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, AMainMenuSelectDest, A, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
 
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(BMainMenuBackDest.Left + 40, BMainMenuBackDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, BMainMenuBackDest, B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Same layout as DrawSelectAndBack, but the A label reads "Next".
        /// </summary>
        internal void DrawNextAndBack()
        {
            spriteBatch.DrawString(spriteFont, "Next", new Vector2(AMainMenuSelectDest.Left + 40, AMainMenuSelectDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, AMainMenuSelectDest, A, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
 
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(BMainMenuBackDest.Left + 40, BMainMenuBackDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, BMainMenuBackDest, B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Fading variant: every element uses the given alpha, the whole group is moved 180 px
        /// lower, and the B prompt is moved 100 px left. The B icon lands at (300,645); its y comes
        /// from AMainMenuSelectDest.Top, which matches BMainMenuBackDest.Top at 465.
        /// </summary>
        internal void DrawNextAndBack(float alpha)
        {
            spriteBatch.DrawString(spriteFont, "Next", new Vector2(AMainMenuSelectDest.Left + 40, AMainMenuSelectDest.Top - 6 +180), new Color(Color.White.R, Color.White.G, Color.White.B, alpha), 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(AMainMenuSelectDest.Left , AMainMenuSelectDest.Top + 180, 26, 26), A, new Color(Color.White.R, Color.White.G, Color.White.B, alpha), 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
 
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(BMainMenuBackDest.Left + 40 -100, BMainMenuBackDest.Top - 6 + 180), new Color(Color.White.R, Color.White.G, Color.White.B, alpha), 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(BMainMenuBackDest.Left - 100, AMainMenuSelectDest.Top + 180, 26, 26), B, new Color(Color.White.R, Color.White.G, Color.White.B, alpha), 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Single centred B prompt: icon at (290,465) and label at x 400 - 75 = 325.
        /// </summary>
        internal void DrawLowBack()
        {
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(BMainMenuBackDest.Left - 75, AMainMenuSelectDest.Top - 8), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(290, 465, 26, 26), B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Three prompts in one row at y 465: A "Set" at x 160, B "Cancel" at x 290 and Y "Reset"
        /// at x 435.
        /// </summary>
        internal void DrawSetAndCancelAndReset()
        {
            spriteBatch.DrawString(spriteFont, "Set", new Vector2(AMainMenuSelectDest.Left + 35, AMainMenuSelectDest.Top - 8), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(160, 465, 26, 26), A, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, "Cancel", new Vector2(BMainMenuBackDest.Left - 75, BMainMenuBackDest.Top - 8), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(290, 465, 26, 26), B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, "Reset", new Vector2(BMainMenuBackDest.Left + 70, BMainMenuBackDest.Top - 8), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(435, 465, 26, 26), Y, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Centred A prompt placed 100 px above the bottom row, at y 365.
        /// </summary>
        internal void DrawSet()
        {
            spriteBatch.DrawString(spriteFont, "Set", new Vector2(BMainMenuBackDest.Left - 75, AMainMenuSelectDest.Top - 8 - 100), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(290, 365, 26, 26), A, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        internal void DrawSelect()
        {
            spriteBatch.DrawString(spriteFont, "Select", new Vector2(BMainMenuBackDest.Left - 75, AMainMenuSelectDest.Top - 8), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(290, 465, 26, 26), A, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Centred B prompt on the raised row at y 365, matching DrawSet.
        /// </summary>
        internal void DrawBack()
        {
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(BMainMenuBackDest.Left - 75, AMainMenuSelectDest.Top - 8 - 100), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(290, 365, 26, 26), B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Centred B prompt on the bottom row at y 465.
        /// </summary>
        internal void DrawCancel()
        {
            spriteBatch.DrawString(spriteFont, "Cancel", new Vector2(BMainMenuBackDest.Left - 75, BMainMenuBackDest.Top - 8), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(290, 465, 26, 26), B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }



        internal void DrawSetAndBack()
        {
            spriteBatch.DrawString(spriteFont, "Set", new Vector2(AMainMenuSelectDest.Left + 40, AMainMenuSelectDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, AMainMenuSelectDest, A, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(BMainMenuBackDest.Left + 40, BMainMenuBackDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, BMainMenuBackDest, B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// The A icon is moved to x 120, left of its usual spot, to make room for the wider
        /// "Marketplace" label, which starts at x 160.
        /// </summary>
        internal void DrawMPAndReset()
        {
            spriteBatch.DrawString(spriteFont, "Marketplace", new Vector2(AMainMenuSelectDest.Left, AMainMenuSelectDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, new Rectangle(120, 465, 26, 26), A, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
            spriteBatch.DrawString(spriteFont, "Reset Flight", new Vector2(BMainMenuBackDest.Left + 40, BMainMenuBackDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, BMainMenuBackDest, B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        internal void DrawReset()
        {
            spriteBatch.DrawString(spriteFont, "Reset Flight", new Vector2(BMainMenuBackDest.Left + 40, BMainMenuBackDest.Top - 6), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            spriteBatch.Draw(texture, BMainMenuBackDest, B, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Steps index by one and wraps around at either end. With maxEntries 4: 3 forward gives 4,
        /// which wraps to 0; 0 backward gives -1, which wraps to 3. With maxEntries 0 the result is
        /// 0 going forward and -1 going backward.
        /// </summary>
        internal int NextOption(bool forward, int index, int maxEntries)
        {
            if (forward)
                index++;
            else
                index--;
            if (index >= maxEntries)
                index = 0;

            if (index < 0)
                index = maxEntries-1;
            return index;


        }
    }
}
