/*
 * Holds the game's three status values (general, simulation and race) in public fields that other
 * code reads and changes directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;

namespace FlightAdventure2
{
    public class GameState
    {
        public GameStati GeneralStatus;
        public SimulationStati SimulationStatus;
        public RaceStati RaceStatus;

        /// <summary>
        /// A new state starts in Initializing, with the simulation normal and the race at its
        /// countdown.
        /// </summary>
        public GameState()
        {
            GeneralStatus = GameStati.Initializing;
            SimulationStatus = SimulationStati.Normal;
            RaceStatus = RaceStati.RaceCountdown;
        }
    }
}
