/*
 * Nag screen for the demo version that invites the player to buy the full game. On each Update it
 * checks again whether the signed-in gamer may buy content. Start and B both request a flight
 * reset and move a free camera back behind the aircraft. A requests the Marketplace only when
 * buying is allowed. Outside the demo the page closes itself on its first Update. Draw picks its
 * headline from whichever trigger flag is set and shows button hints that match the purchase
 * privilege.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace FlightAdventure2
{
    public class UIPageSalesMenu : UIPage
    {
        public UserSettings settings;
        public GuideInteraction guide;
        public Camera camera;
        public AircraftObject aircraft;

        /// <summary>
        /// The caller sets one of these three flags to choose the headline. Draw checks them in the
        /// order border, landing, time.
        /// </summary>
        public bool triggeredByBorder = false;
        public bool triggeredByLanding = false;
        public bool triggeredByTime = false;

        private bool hasPrivilegeForMarketplace = false;

        public override bool SwitchToMultiplayerPossible()
        {
            return false;
        }

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // Reset at the start of each Update, so a sign-out or lost privilege takes effect on
            // the next frame.
            hasPrivilegeForMarketplace = false;

            // The checks are nested, so guide.gamer is only touched once validSignIn is true.
            if (guide.validSignIn)
            {
                if (guide.gamer.IsSignedInToLive)
                {
                    if (guide.gamer.Privileges.AllowPurchaseContent)
                    {
                        hasPrivilegeForMarketplace = true;
                    }
                }
            }

            // user input
            if (gamepad.StartSingle)
            {
                // Start and B do exactly the same thing here; both return the player to flying.
                resetFlight = true;

                // switch camera back to stable behind aircraft
                if (camera.cameraMode == CameraMode.Free)
                    camera.cameraMode = CameraMode.FollowAircraftStaticCamStableHorizon;
            }

            // user input
            if (gamepad.BSingle)
            {
                resetFlight = true;

                // switch camera back to stable behind aircraft
                if (camera.cameraMode == CameraMode.Free)
                    camera.cameraMode = CameraMode.FollowAircraftStaticCamStableHorizon;
            }

            if (gamepad.ASingle)
            {
                // Without the privilege, A does nothing, which matches Draw showing only the reset
                // hint in that case.
                if (hasPrivilegeForMarketplace)
                    goToMarketplace = true;
            }

            // In the full version the page requests closing on every Update. Input flags set above
            // in the same frame still stay set.
            if (!isDemoVersion)
            {
                closeUI = true;
            }

            gamepad.ResetButtons();
            // A redraw is requested every frame because the privilege, and with it the drawn
            // hints, can change at any time.
            redrawRequired = true;
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);

            DrawMainBackground();

            if (hasPrivilegeForMarketplace)
            {
                DrawMPAndReset();
            }
            else
            {
                DrawReset();
            }

            spriteBatch.DrawString(spriteFont, "Demo Version", new Vector2(10.0f, 10.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

            int d = 20;

            // Only the first set flag chooses the headline. If none is set, the headline row stays
            // empty.
            if (triggeredByBorder)
                spriteBatch.DrawString(spriteFont, "Do you want to explore the whole Island?", new Vector2(d, UIPage.mainMenuYs[1]), Color.Goldenrod);
            else if (triggeredByLanding)
                spriteBatch.DrawString(spriteFont, "Can you land with a P-51?", new Vector2(d, UIPage.mainMenuYs[1]), Color.Goldenrod);
            else if (triggeredByTime)
                spriteBatch.DrawString(spriteFont, "Want more time with the P-51?", new Vector2(d, UIPage.mainMenuYs[1]), Color.Goldenrod);

            spriteBatch.DrawString(spriteFont, "Please visit the Marketplace", new Vector2(d + 120, UIPage.mainMenuYs[3]), Color.White);

            spriteBatch.DrawString(spriteFont, "to purchase the full version.", new Vector2(d + 120, UIPage.mainMenuYs[4]), Color.White);
        }
    }
}
