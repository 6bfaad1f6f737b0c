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
    /// <summary>
    /// Overall lifecycle of the game, separate from the simulation state and the race state below.
    /// </summary>
    public enum GameStati { Initializing, Running, Finala8te };
    public enum SimulationStati { Normal, Paused, Intro, Outro , Cutscene}
    public enum RaceStati { RaceCountdown, Start, InRace, End }

    public class GameState
    {
        public GameStati GeneralStatus;
        public SimulationStati SimulationStatus;
        public RaceStati RaceStatus;

        /// <summary>
        /// A new game starts out initializing, with the simulation running normally and the race
        /// waiting at the countdown.
        /// </summary>
        public GameState()
        {
            GeneralStatus = GameStati.Initializing;
            SimulationStatus = SimulationStati.Normal;
            RaceStatus = RaceStati.RaceCountdown;
        }
    }
}
