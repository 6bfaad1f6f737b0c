/*
 * Turns successive XNA GamePadState snapshots into "just pressed" flags that last one frame, plus
 * the current thumbstick vectors. Update must run once per frame with the newest state. It moves
 * the previous State into lastGamePadState and clears every Single flag. It then sets a flag only
 * where a button is Pressed now and was Released in the previous snapshot. ResetButtons clears the
 * flags and sticks without touching the stored snapshots, so the next Update still compares
 * against the real previous frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class FAGamePadState
    {
        /// <summary>
        /// Snapshot from the previous Update, the "before" side of every edge test.
        /// </summary>
        GamePadState lastGamePadState;
        /// <summary>
        /// Latest snapshot, kept so the next Update can shift it into lastGamePadState.
        /// </summary>
        public GamePadState State;

        public bool upSingle;
        public bool downSingle;
        public bool leftSingle;
        public bool rightSingle;
        public bool XSingle;
        public bool YSingle;
        public bool ASingle;
        public bool BSingle;
        public bool BackSingle;
        public bool StartSingle;
        public bool LeftClickSingle;
        public bool RightClickSingle;

        public Vector2 LeftStick;
        public Vector2 RightStick;

        GamePadState gamePadState;

        /// <summary>
        /// Both snapshots start as the same state, so a button already held when the object is
        /// built gives no Single flag on the first Update.
        /// </summary>
        public FAGamePadState(GamePadState current)
        {
            this.lastGamePadState = current;
            this.State = current;
        }

        /// <summary>
        /// Set true by every Update and false by ResetButtons, so callers can tell whether fresh
        /// input has arrived since the last reset.
        /// </summary>
        public bool flightControlActive;

        public void ResetButtons()
        {
            this.upSingle = false;
            this.downSingle = false;
            this.leftSingle = false;
            this.rightSingle = false;
            this.XSingle = false;
            this.YSingle = false;
            this.ASingle = false;
            this.BSingle = false;
            this.BackSingle = false;
            this.StartSingle = false;
            this.LeftClickSingle = false;
            this.RightClickSingle = false;
            this.flightControlActive = false;

            // Zero vectors, so a caller reading the sticks after a reset sees no deflection until
            // the next Update.
            this.LeftStick = new Vector2();
            this.RightStick = new Vector2();

        }

        public void Update(GamePadState current)
        {
            // The old State must be saved before it is overwritten; otherwise both snapshots would
            // be equal and no press could ever be detected.
            this.lastGamePadState = this.State;
            this.State = current;
            // Flags are cleared on each call so a press lasts exactly one frame; e.g. X held for
            // three frames gives XSingle true, false, false.
            this.upSingle = false;
            this.downSingle = false;
            this.leftSingle = false;
            this.rightSingle = false;
            this.XSingle = false;
            this.YSingle = false;
            this.ASingle = false;
            this.BSingle = false;
            this.BackSingle = false;
            this.StartSingle = false;
            this.LeftClickSingle = false;
            this.RightClickSingle = false;
            this.flightControlActive = true;
           
            // The sticks are analog values, so they are copied as they are each frame with no edge
            // logic.
            this.LeftStick = current.ThumbSticks.Left;
            this.RightStick = current.ThumbSticks.Right; 

            if (current.Buttons.X == ButtonState.Pressed && lastGamePadState.Buttons.X == ButtonState.Released)
            {
                this.XSingle = true;
            }

            if (current.Buttons.Y == ButtonState.Pressed && lastGamePadState.Buttons.Y == ButtonState.Released)
            {
                this.YSingle = true;
            }

            if (current.Buttons.A == ButtonState.Pressed && lastGamePadState.Buttons.A == ButtonState.Released)
            {
                this.ASingle = true;
            }

            if (current.Buttons.B == ButtonState.Pressed && lastGamePadState.Buttons.B == ButtonState.Released)
            {
                this.BSingle = true;
            }

            if (current.DPad.Left == ButtonState.Pressed && lastGamePadState.DPad.Left == ButtonState.Released)
            {
                this.leftSingle = true;
            }

            if (current.DPad.Right == ButtonState.Pressed && lastGamePadState.DPad.Right == ButtonState.Released)
            {
                this.rightSingle = true;
            }

            if (current.DPad.Up == ButtonState.Pressed && lastGamePadState.DPad.Up == ButtonState.Released)
            {
                this.upSingle = true;
            }

            if (current.DPad.Down == ButtonState.Pressed && lastGamePadState.DPad.Down == ButtonState.Released)
            {
                this.downSingle = true;
            }

            if (current.Buttons.Back == ButtonState.Pressed && lastGamePadState.Buttons.Back == ButtonState.Released)
            {
                this.BackSingle = true;
            }

            if (current.Buttons.Start == ButtonState.Pressed && lastGamePadState.Buttons.Start == ButtonState.Released)
            {
                this.StartSingle = true;
            }

            // LeftStick and RightStick here are the stick click buttons, not the analog axes
            // copied above.
            if (current.Buttons.LeftStick == ButtonState.Pressed && lastGamePadState.Buttons.LeftStick == ButtonState.Released)
            {
                this.LeftClickSingle = true;
            }

            if (current.Buttons.RightStick == ButtonState.Pressed && lastGamePadState.Buttons.RightStick == ButtonState.Released)
            {
                this.RightClickSingle = true;
            }
        }

    }
}
