/*
 * Lets the player mark a region of the aircraft's replay and shows that region as a timeline bar.
 * Update reads single button presses: X sets the region start and Y sets the region end, both at
 * the replay's current frame number. A clears the region and B closes the page. On every Update
 * the page sets the camera's replay-region flag, and it clears that flag only on B. Draw splits a
 * 672-pixel bar into grey, green and grey segments from fractions returned by the replay. It adds
 * a pointer at the current position and the four button hints.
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
    public class UIPageReplayMenuReplayRegion : UIPage
    {
        public UserSettings settings;
        public AircraftObject aircraft;
        public Camera camera;

        /// <summary>
        /// Not read or written anywhere in this page.
        /// </summary>
        public float previousValue;

        /// <summary>
        /// Returning false keeps a switch to multiplayer from being offered while the replay region
        /// is being edited.
        /// </summary>
        public override bool SwitchToMultiplayerPossible()
        {
            return false;
        }

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // Set again on every Update, so the camera sees the flag as true for as long as this
            // page is active. Only the B branch below turns it off, just before the page closes.
            camera.SettingReplayRegionActive = true;
            redrawRequired = true;

            if (gamepad.XSingle)
            {
                // The start and end are taken from currentReplayFrame_NR, so the region edges land
                // wherever playback currently stands.
                aircraft.replay.SetReplayRegionStart(aircraft.replay.currentReplayFrame_NR);
            }

            if (gamepad.YSingle)
            {
                aircraft.replay.SetReplayRegionEnd(aircraft.replay.currentReplayFrame_NR);
            }

            if (gamepad.BSingle)
            {
                camera.SettingReplayRegionActive = false;
                closeUI = true;
            }

            // The four button checks are independent. If several presses arrive in the same frame,
            // all of them run in the order X, Y, B, A, so A can clear a region that X or Y just
            // set.
            if (gamepad.ASingle)
            {
                aircraft.replay.ResetReplayRegion();
            }

            gamepad.ResetButtons();
        }

        /// <summary>
        /// Each button rectangle is 30% of the A sprite's width and height, and the four sit side
        /// by side at x 0, 190, 380 and 570 in the row at y 300. These field initializers run when
        /// the page is constructed, using whatever UIPage.A holds at that moment.
        /// </summary>
        Rectangle ReplayRegionSetStartDest = new Rectangle(0, 300, Convert.ToInt32(Convert.ToSingle(UIPage.A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(UIPage.A.Height) * 0.3f));
        Rectangle ReplayRegionSetEndDest = new Rectangle(190, 300, Convert.ToInt32(Convert.ToSingle(UIPage.A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(UIPage.A.Height) * 0.3f));
        Rectangle ReplayRegionResetDest = new Rectangle(380, 300, Convert.ToInt32(Convert.ToSingle(UIPage.A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(UIPage.A.Height) * 0.3f));
        Rectangle ReplayRegionBackDest = new Rectangle(570, 300, Convert.ToInt32(Convert.ToSingle(UIPage.A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(UIPage.A.Height) * 0.3f));

        public override void Draw()
        {
            device.Clear(Color.Transparent);

            spriteBatch.DrawString(spriteFont, "Replay Region", new Vector2(10.0f, 10.0f), Color.White);

            // The three values are used as fractions of the bar length, which is why they are
            // multiplied by 672 below.
            float startPos = aircraft.replay.GetDisplay_ReplayRegionStartPosition();
            float endPos = aircraft.replay.GetDisplay_ReplayRegionEndPosition();
            float currentPos = aircraft.replay.GetDisplay_CurrentReplayPosition();

            // Example: start 0.25 and end 0.75 give 168 and 504 px. The grey part then spans x 4
            // to 172, the green part spans 336 px from x 172, and the trailing grey part spans 168
            // px from x 508.
            int width_Start = Convert.ToInt32(startPos * 672.0f);
            int width_End = Convert.ToInt32(endPos * 672.0f);
            int posCurrent = Convert.ToInt32(currentPos * 672.0f);

            // The leading grey segment is skipped when the region starts at the very beginning, so
            // no zero-width rectangle is drawn.
            if (width_Start > 0)
            {
                spriteBatch.Draw(
                    texture,
                    new Rectangle(4, 260, width_Start, 30),
                    UIPage.ReplayRegionGrey,
                    Color.White,
                    0,
                    new Vector2(0, 0),
                    SpriteEffects.None,
                    1.0f);
            }

            // The green segment is drawn in every case, starting right where the leading grey ends
            // at 4 + width_Start.
            spriteBatch.Draw(
                texture,
                new Rectangle(4 + width_Start, 260, width_End - width_Start, 30),
                UIPage.ReplayRegionGreen,
                Color.White,
                0,
                new Vector2(0, 0),
                SpriteEffects.None,
                1.0f);

            // The trailing grey segment fills from the region end to the bar's right edge at x
            // 676. It is skipped when the region reaches the end.
            if (672 - width_End > 0)
            {
                spriteBatch.Draw(
                    texture,
                    new Rectangle(4 + width_End, 260, 672 - width_End, 30),
                    UIPage.ReplayRegionGrey,
                    Color.White,
                    0,
                    new Vector2(0, 0),
                    SpriteEffects.None,
                    1.0f);
            }

            // The pointer x comes from the current position times 672. It sits at y 254, six
            // pixels above the bar's top at 260.
            spriteBatch.Draw(
                texture,
                new Rectangle(posCurrent, 254, UIPage.ReplayRegionPointer.Width, UIPage.ReplayRegionPointer.Height),
                UIPage.ReplayRegionPointer,
                Color.White,
                0,
                new Vector2(0, 0),
                SpriteEffects.None,
                0.5f);

            // The trigger icons are drawn at 30% scale above the right end of the bar, between the
            // fast-backward and fast-forward icons. This page's Update reads no trigger input.
            spriteBatch.Draw(
                texture,
                new Vector2(572.0f, 191.0f),
                UIPage.LeftTrigger,
                Color.White,
                0,
                new Vector2(0, 0),
                0.3f,
                SpriteEffects.None,
                1.0f);

            spriteBatch.Draw(
                texture,
                new Vector2(605.0f, 191.0f),
                UIPage.RightTrigger,
                Color.White,
                0,
                new Vector2(0, 0),
                0.3f,
                SpriteEffects.None,
                1.0f);

            spriteBatch.Draw(
                texture,
                new Vector2(539.0f, 201.0f),
                UIPage.FastBackward,
                Color.White,
                0,
                new Vector2(0, 0),
                1.0f,
                SpriteEffects.None,
                1.0f);

            spriteBatch.Draw(
                texture,
                new Vector2(635.0f, 201.0f),
                UIPage.FastForward,
                Color.White,
                0,
                new Vector2(0, 0),
                1.0f,
                SpriteEffects.None,
                1.0f);

            // draw buttons
            spriteBatch.DrawString(spriteFont, "Set Start", new Vector2(ReplayRegionSetStartDest.Left + 30, ReplayRegionSetStartDest.Top - 8), Color.White);

            // The X sprite pairs with the "Set Start" label, matching the X press that sets the
            // region start in Update.
            spriteBatch.Draw(
                texture,
                ReplayRegionSetStartDest,
                UIPage.X,
                Color.White,
                0,
                new Vector2(0, 0),
                SpriteEffects.None,
                1.0f);

            // Each label is placed 30 px right of and 8 px above its button rectangle's top-left
            // corner.
            spriteBatch.DrawString(spriteFont, "Set End", new Vector2(ReplayRegionSetEndDest.Left + 30, ReplayRegionSetEndDest.Top - 8), Color.White);

            spriteBatch.Draw(
                texture,
                ReplayRegionSetEndDest,
                UIPage.Y,
                Color.White,
                0,
                new Vector2(0, 0),
                SpriteEffects.None,
                1.0f);

            spriteBatch.DrawString(spriteFont, "Clear", new Vector2(ReplayRegionResetDest.Left + 30, ReplayRegionResetDest.Top - 8), Color.White);

            // The A sprite doubles as the source for every button's size, through the rectangles
            // defined above.
            spriteBatch.Draw(
                texture,
                ReplayRegionResetDest,
                UIPage.A,
                Color.White,
                0,
                new Vector2(0, 0),
                SpriteEffects.None,
                1.0f);

            spriteBatch.DrawString(spriteFont, "Back", new Vector2(ReplayRegionBackDest.Left + 30, ReplayRegionBackDest.Top - 8), Color.White);

            spriteBatch.Draw(
                texture,
                ReplayRegionBackDest,
                UIPage.B,
                Color.White,
                0,
                new Vector2(0, 0),
                SpriteEffects.None,
                1.0f);
        }
    }
}
