using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2.Tests
{
    /// <summary>
    /// Steps for a GameRunner script, run one after another: presses on the virtual pad, holds,
    /// waits for the game and checks. Run returns true once the last step is done.
    /// </summary>
    class PadScript
    {
        readonly List<Func<GameRunner, int, bool>> steps = new List<Func<GameRunner, int, bool>>();
        int index;
        int stepStart;

        /// <summary>A step: called each frame with the frames since it began until it returns true.</summary>
        public PadScript Step(Func<GameRunner, int, bool> step)
        {
            steps.Add(step);
            return this;
        }

        /// <summary>Presses a button, then leaves the game eight frames.</summary>
        public PadScript Press(VirtualPad.Button button, int times = 1)
        {
            for (int i = 0; i < times; i++)
                Hold(button, 1).Step((game, t) => t >= 8);
            return this;
        }

        /// <summary>
        /// Holds a button down until the game has seen it down for the given updates, then lets
        /// it go until the game sees it up. A game that runs late does several updates between two
        /// reads of the pad, so a press is only known to have landed once the game has read it.
        /// </summary>
        public PadScript Hold(VirtualPad.Button button, int frames)
        {
            int seenDown = 0;
            return Step((game, t) =>
            {
                if (t == 0)
                    seenDown = 0;
                bool down = IsDown(GamePad.GetState(PlayerIndex.One), button);
                if (down)
                    seenDown++;
                game.pad.Set(button, seenDown < frames);
                return seenDown >= frames && !down;
            });
        }

        static bool IsDown(GamePadState state, VirtualPad.Button button)
        {
            switch (button)
            {
                case VirtualPad.Button.A: return state.Buttons.A == ButtonState.Pressed;
                case VirtualPad.Button.B: return state.Buttons.B == ButtonState.Pressed;
                case VirtualPad.Button.X: return state.Buttons.X == ButtonState.Pressed;
                case VirtualPad.Button.Y: return state.Buttons.Y == ButtonState.Pressed;
                case VirtualPad.Button.Back: return state.Buttons.Back == ButtonState.Pressed;
                case VirtualPad.Button.Start: return state.Buttons.Start == ButtonState.Pressed;
                case VirtualPad.Button.LeftStick: return state.Buttons.LeftStick == ButtonState.Pressed;
                case VirtualPad.Button.RightStick: return state.Buttons.RightStick == ButtonState.Pressed;
                case VirtualPad.Button.LeftShoulder: return state.Buttons.LeftShoulder == ButtonState.Pressed;
                case VirtualPad.Button.RightShoulder: return state.Buttons.RightShoulder == ButtonState.Pressed;
                case VirtualPad.Button.Up: return state.DPad.Up == ButtonState.Pressed;
                case VirtualPad.Button.Down: return state.DPad.Down == ButtonState.Pressed;
                case VirtualPad.Button.Left: return state.DPad.Left == ButtonState.Pressed;
                case VirtualPad.Button.Right: return state.DPad.Right == ButtonState.Pressed;
                default: return state.Buttons.BigButton == ButtonState.Pressed;
            }
        }

        public PadScript WaitFor(Func<GameRunner, bool> condition)
        {
            return Step((game, t) => condition(game));
        }

        public PadScript Do(Action<GameRunner> action)
        {
            return Step((game, t) => { action(game); return true; });
        }

        /// <summary>Start on the title screen until the game has loaded into free flight.</summary>
        public PadScript StartFreeFlight()
        {
            return Step((game, t) =>
            {
                GameStati status = game.Field<GameState>("gameStatus").GeneralStatus;
                game.pad.Set(VirtualPad.Button.Start, status == GameStati.StartScreenActive && t % 30 < 2);
                return status == GameStati.SimulationRunning;
            });
        }

        public bool Run(GameRunner game, int frame)
        {
            while (index < steps.Count && steps[index](game, frame - stepStart))
            {
                index++;
                stepStart = frame;
            }
            return index == steps.Count;
        }
    }
}
