/*
 * Plays one music title at a time from a music sound bank, stopping the current cue before
 * starting another. The current title is remembered, so repeated requests for it do nothing until
 * StopMusic resets it.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace FlightAdventure2
{
    public class VDAudioMusic
    {
        public enum MusicTitle
        {
            Victory,
            TrailerShort,
            AngelicDisko,
            Orch,
            None
        }
        
        private Cue CueCurrent = null;
        private MusicTitle eCurrentMusicTitle = VDAudioMusic.MusicTitle.None;
        private Single _Volume = 1.0f;
        private WaveBank MusicWaveBank;
        private SoundBank MusicSoundBank;
        private Cue CueVictory;
        private Cue CueTrailerShort;
        private Cue CueAngelicDisko;
        private Cue CueOrch;
        private AudioCategory CategoryMusic; 

        /// <summary>
        /// Clamped to 0 to 2 and applied to the music category, which Initialize must have fetched.
        /// </summary>
        public Single Volume
        {
            get { return _Volume; }
            set
            {
                if (value > 2.0f)
                {
                    _Volume = 2.0f;
                }
                else if (value < 0.0f)
                {
                    _Volume = 0.0f;
                }
                else
                {
                    _Volume = value;
                }
                this.CategoryMusic.SetVolume(this._Volume);
            }
        }

        public void Initialize(AudioEngine VDAudioEngine)
        {
            //Load everything
            this.MusicSoundBank = new SoundBank(VDAudioEngine, "Content\\Sound\\Music.xsb");
            // The wave bank is loaded whole: MonoGame's desktop XACT cannot stream. Update is then
            // called so the engine can process the newly loaded banks before any cue is requested.
            this.MusicWaveBank = new WaveBank(VDAudioEngine, "Content\\Sound\\Music.xwb");
            VDAudioEngine.Update();

            CategoryMusic = VDAudioEngine.GetCategory("Music");
            // Sets the category to the 1.0 default of _Volume.
            this.CategoryMusic.SetVolume(1.0f);
        }

        /// <summary>
        /// Requesting the recorded title returns at once, even if its cue has already finished.
        /// Victory and TrailerShort each get a fresh cue from the bank; any other title, None
        /// included, only stops the current music, yet is still recorded as current.
        /// </summary>
        public void PlayMusic(MusicTitle MusicTitle)
        {
            if (this.eCurrentMusicTitle == MusicTitle)
            {
                //music still playing, do nothing
                return;
            }

            if (this.CueCurrent != null)
            {
                if (this.CueCurrent.IsPlaying == true)
                {
                    this.CueCurrent.Stop(AudioStopOptions.Immediate);
                }
            }
            switch (MusicTitle)
            {

                case MusicTitle.Victory:
                    this.CueVictory = this.MusicSoundBank.GetCue("Victory");
                    this.CueCurrent = this.CueVictory;
                    this.CueVictory.Play();
                    break;
                case MusicTitle.TrailerShort:
                    this.CueTrailerShort = this.MusicSoundBank.GetCue("TrailerShort");
                    this.CueCurrent = this.CueTrailerShort;
                    this.CueTrailerShort.Play();
                    break;
                default:
                    break;
            }
            this.eCurrentMusicTitle = MusicTitle;
        }

        /// <summary>
        /// The title is reset to None only when a cue was playing; if the music had already ended,
        /// the old title stays and a PlayMusic call for it returns without playing.
        /// </summary>
        public void StopMusic()
        {

            if (this.CueCurrent != null)
            {
                if (this.CueCurrent.IsPlaying == true)
                {
                    this.CueCurrent.Stop(AudioStopOptions.Immediate);
                    this.eCurrentMusicTitle = MusicTitle.None;
                }
            }
        }

    }
}
