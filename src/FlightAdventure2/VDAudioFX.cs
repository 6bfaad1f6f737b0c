/*
 * Plays one-shot effect sounds from an FX sound bank loaded by Initialize: crash and big
 * explosions, and light and severe structure damage. Every play method goes through PlayCue, which
 * fetches a fresh cue when the stored one has stopped and applies 3D positioning only for the
 * explosions. Apply3DSound supplies the listener and emitter those explosions use, so it must run
 * before an explosion is played.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace FlightAdventure2
{
    public class VDAudioFX
    {

        private WaveBank FXWaveBank;
        private SoundBank FXSoundBank;
        private Boolean bApply3DSound = false;
        private AudioEmitter ACEmitter;
        private AudioListener ACListener;
        private Cue CueCrashExplo;
        private Cue CueBigExplo;
        private Cue CueStructureDamageLight;
        private Cue CueStructureDamageMedium;
        private Cue CueStructureDamageSevere;
        private AudioCategory CategoryFX;
        private float _Volume = 0.0f;

        /// <summary>
        /// Clamped to 0 to 2 and applied to the FX category, which exists only after Initialize.
        /// </summary>
        public float Volume {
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
                CategoryFX.SetVolume(_Volume);
            }
        }



        /// <summary>
        /// The banks are loaded and the engine updated before the category and cues are requested,
        /// so the cues are ready when the play methods first run.
        /// </summary>
        public void Initialize(AudioEngine VDAudioEngine)
        {
            this.FXSoundBank = new SoundBank(VDAudioEngine, "Content\\Sound\\FX.xsb");
            this.FXWaveBank = new WaveBank(VDAudioEngine, "Content\\Sound\\FX.xwb");
            VDAudioEngine.Update();
            CategoryFX = VDAudioEngine.GetCategory("FX");

            this.CueCrashExplo = this.FXSoundBank.GetCue("Explo1");
            this.CueBigExplo = this.FXSoundBank.GetCue("BigExplo_01");
            this.CueStructureDamageLight = this.FXSoundBank.GetCue("StructureDamageLight");
            this.CueStructureDamageSevere = this.FXSoundBank.GetCue("StructureDamageSevere");
        }

        public void PlayCrashExplosion()
        {
            PlayCue(this.CueCrashExplo, "Explo1", true);
        }
        public void PlayExplosion()
        {
            PlayCue(this.CueBigExplo, "BigExplo_01", true);
        }
        public void PlayLightStructureDamage()
        {
            PlayCue(this.CueStructureDamageLight, "StructureDamageLight", false);
        }
        public void PlaySevereStructureDamage()
        {
            PlayCue(this.CueStructureDamageSevere, "StructureDamageSevere", false);
        }

        /// <summary>
        /// Cue2Play is a copy of the field reference, so a cue fetched here lives only for this
        /// call while the stored field keeps the first cue; once that cue has stopped, every later
        /// call fetches a new one. A call while the stored cue is still playing does nothing. For a
        /// prepared cue that never played, the first block plays it and the later checks find it
        /// playing, so it sounds once.
        /// </summary>
        private void PlayCue(Cue Cue2Play, string CueName, Boolean Apply3D)
        {
            // Any InvalidOperationException from a cue operation is swallowed and nothing plays
            // for this call.
            try 
            {
                if (Cue2Play != null) {
                    if (Cue2Play.IsPlaying == false) {
                        if (Cue2Play.IsStopped == true) {
                            Cue2Play = FXSoundBank.GetCue(CueName);
                            if (Apply3D) {
                                Cue2Play.Apply3D(this.ACListener, this.ACEmitter);
                            }
                        }
                        if (Cue2Play.IsPlaying == false) {
                            Cue2Play.Play();
                            if (Apply3D) {
                                Cue2Play.Apply3D(this.ACListener, this.ACEmitter);
                            }
                        }
                    }
                    if (Cue2Play != null && (Cue2Play.IsStopped == true || Cue2Play.IsStopping == true)) {
                        Cue2Play = FXSoundBank.GetCue(CueName);
                        if (Apply3D) {
                            Cue2Play.Apply3D(this.ACListener, this.ACEmitter);
                        }
                    }
                    if (Cue2Play.IsPlaying == false) {
                        if (Apply3D) {
                            Cue2Play.Apply3D(this.ACListener, this.ACEmitter);
                        }
                        Cue2Play.Play();
                    }
                }
            }
            catch (System.InvalidOperationException)
            {
                //Do nothing here
            }

        }
        #region "3D Settings"
        /// <summary>
        /// Stores the listener and emitter for explosion cues and positions the two explosion cues
        /// that are not playing; the structure damage cues are never positioned.
        /// </summary>
        public void Apply3DSound(ref AudioListener Listener, ref AudioEmitter Emitter)
        {
            this.bApply3DSound = true;
            this.ACListener = Listener;
            this.ACEmitter = Emitter;
            if (this.CueCrashExplo != null)
            {
                if (this.CueCrashExplo.IsPlaying == false)
                {
                    this.CueCrashExplo.Apply3D(this.ACListener, this.ACEmitter);
                }
            }
            if (this.CueBigExplo != null)
            {
                if (this.CueBigExplo.IsPlaying == false)
                {
                    this.CueBigExplo.Apply3D(this.ACListener, this.ACEmitter);
                }
            }
        }
        public void Dispose3DSound()
        {
            this.bApply3DSound = false;
        }
        #endregion
        
    }
}
