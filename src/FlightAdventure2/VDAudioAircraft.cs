/*
 * Plays the aircraft's engine, engine-start and stall-warning sounds through XACT cues loaded by
 * Initialize. It turns a thrust value into an RPM variable that the sound bank uses to pitch one
 * engine sound. Callers must run Initialize and then Apply3DSound before any engine call, because
 * the cue code and SetSoundParams use the category, emitter and listener those two set. Each
 * engine call first applies the inside or outside cockpit volume; then a negative thrust stops the
 * engine cues, a positive one starts or updates them, and zero leaves them as they are. A cue that
 * has stopped is replaced with a fresh one from the sound bank, because an XACT cue cannot be
 * played again once stopped.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;


namespace FlightAdventure2
{
    public class VDAudioAircraft
    {
        //The aircraft sounds are made up of a single engine sound that is given a pitch value to turn it into
        //the different RPMs, which range between RPMMin and RPMMax
        private const Int32 RPMMin = 1100;
        /// <summary>
        /// RPM is interpolated between these bounds: thrust 0 maps to 1100 and thrust 100 to 3500,
        /// a span of 2400.
        /// </summary>
        private const Int32 RPMMax = 3500;
        private Boolean bApply3DSound = false;
        /// <summary>
        /// Set by every start or run call that gets positive thrust, and cleared by
        /// SoundCutOffEngine.
        /// </summary>
        private Boolean bEngineStarted = false;
        //For the main volume, there are different volumes for inside and outside of the cockpit
        private Single _VolumeInside = 1.0f;
        private Single _VolumeOutside = 1.0f;
        /// <summary>
        /// RPM holds the value last computed from thrust, and previousRPM the value last sent to
        /// the running-engine cue, so unchanged values need not be sent again.
        /// </summary>
        private int RPM = 0;
        private int previousRPM = 0;

        private WaveBank ACWaveBank;
        private SoundBank ACSoundBank;
        private AudioEmitter ACEmitter;
        private AudioListener ACListener;
        private Cue CueStartnRunEngine;
        private Cue CueRunningEngine;
        private Cue CueStallWarning;
        private Cue CueStartEngine;
        private AudioCategory CategoryEngine;
        private Boolean InsideCockpit;

        #region "Volume Properties"
        /// <summary>
        /// Clamped to the range 0 to 2 and pushed straight to the engine category, so Initialize
        /// must have run first. Both volume setters write the same category, so the last one set is
        /// heard until the next engine call reapplies the volume for the current view.
        /// </summary>
        public Single VolumeInside
        {
            get { return _VolumeInside; }
            set {
                if (value > 2.0f)
                {
                    _VolumeInside = 2.0f;
                }
                else if (value < 0.0f)
                {
                    _VolumeInside = 0.0f;
                }
                else
                {
                    _VolumeInside = value;
                }
                this.CategoryEngine.SetVolume(this._VolumeInside);
            }

        }
        public Single VolumeOutside
        {
            get { return _VolumeOutside; }
            set
            {
                if (value > 2.0f)
                {
                    _VolumeOutside = 2.0f;
                }
                else if (value < 0.0f)
                {
                    _VolumeOutside = 0.0f;
                }
                else
                {
                    _VolumeOutside = value;
                }
                this.CategoryEngine.SetVolume(this._VolumeOutside);
            }
        }
        #endregion

        /// <summary>
        /// Loads the engine wave and sound banks and prepares the four cues and the engine
        /// category; every other method reads these fields.
        /// </summary>
        public void Initialize(AudioEngine VDAudioEngine)
        {
            ACWaveBank = new WaveBank(VDAudioEngine, "Content\\Sound\\Engine.xwb");
            ACSoundBank = new SoundBank(VDAudioEngine, "Content\\Sound\\Engine.xsb");
            CueStartnRunEngine = ACSoundBank.GetCue("EngineStartnRun");
            CueRunningEngine = ACSoundBank.GetCue("EngineRunning");
            CueStallWarning = ACSoundBank.GetCue("StallWarning");
            CueStartEngine = ACSoundBank.GetCue("StartEngine");
            CategoryEngine = VDAudioEngine.GetCategory("Engine");
        }

        //This method is used for both starting the aircraft and impulse driving
        //At least while the aircraft is being started, it has to be considered that the thrust can also be 0 (the shutdown starting the cue while the aircraft 
        //is already standing still.)
        public void SoundStartnRunEngine(int Thrust, Boolean InsideCockpit)
        {
            //Set all the sound parameters
            SetSoundParams(InsideCockpit);

            if (Thrust < 0)
            {
                SoundCutOffEngine();
            }
            else if (Thrust > 0)
            {
                if (this.bEngineStarted == false)
                {
                    this.bEngineStarted = true;
                }
                _SoundStartnRunEngine(Thrust);
            }
            else
            {
                //Nothing to do
            }
        }
        /// <summary>
        /// Thrust is read as a percentage: for thrust 50, RPM = 1100 + (int)(0.5 * 2400) = 2300.
        /// This is only reached with positive thrust, so the lowest result is 1124, for thrust 1.
        /// </summary>
        private void _SoundStartnRunEngine(int Thrust)
        {
            RPM = RPMMin + (int)((Thrust / 100.0f) * (RPMMax - RPMMin)); 
            
            // Any InvalidOperationException thrown by a cue operation below is swallowed, leaving
            // the sound unchanged for this call.
            try
            {
                // A stopped or stopping cue cannot be restarted, so a new one is taken from the
                // bank and given the RPM and 3D position before it plays.
                if (CueStartnRunEngine.IsStopped == true || CueStartnRunEngine.IsStopping == true)
                {
                    //Get the cue from the sound bank for the first time, assign the pitch
                    this.CueStartnRunEngine = this.ACSoundBank.GetCue("EngineStartnRun");
                    this.CueStartnRunEngine.SetVariable("RPM", RPM);
                    this.CueStartnRunEngine.Apply3D(this.ACListener, this.ACEmitter);
                }

                // Apply3D runs on every pass so the cue follows the current emitter and listener;
                // a cue already playing only has its RPM variable updated.
                if (CueStartnRunEngine.IsPlaying == false)
                {
                    //Start the thing
                    CueStartnRunEngine.Apply3D(this.ACListener, this.ACEmitter);
                    CueStartnRunEngine.Play();
                }
                else
                {
                    //Just update the pitch
                    CueStartnRunEngine.Apply3D(this.ACListener, this.ACEmitter);
                    CueStartnRunEngine.SetVariable("RPM", RPM);
                }
            }
            catch (System.InvalidOperationException)
            {
                //Do nothing here
            }
        }

        //This method is only called once, when the aircraft gets only into starting mode but wasn't started before.
        public void SoundStartEngine(Boolean InsideCockpit)
        {
            SetSoundParams(InsideCockpit);

            if (this.bEngineStarted == false)
            {
                this.bEngineStarted = true;
            }

            _SoundStartEngine();
        }
        /// <summary>
        /// Plays the start sound, fetching a fresh cue once the previous one has stopped; unlike
        /// the engine cues it is given no RPM variable.
        /// </summary>
        private void _SoundStartEngine()
        {
            try
            {
                if (this.CueStartEngine.IsStopped == true || this.CueStartEngine.IsStopping == true)
                {
                    //Get the cue from the sound bank again
                    this.CueStartEngine = this.ACSoundBank.GetCue("StartEngine");
                    this.CueStartEngine.Apply3D(this.ACListener, this.ACEmitter);
                }

                if (CueStartEngine.IsPlaying == false)
                {
                    //Start the thing
                    this.CueStartEngine.Apply3D(this.ACListener, this.ACEmitter);
                    this.CueStartEngine.Play();
                }
                else
                {
                    //Just update the 3D position
                    this.CueStartEngine.Apply3D(this.ACListener, this.ACEmitter);
                }
            }
            catch (System.InvalidOperationException)
            {
                //Do nothing here
            }
        }

        /// <summary>
        /// Same thrust rule as SoundStartnRunEngine, but drives the EngineRunning cue instead of
        /// EngineStartnRun.
        /// </summary>
        public void SoundRunningEngine(int Thrust, Boolean InsideCockpit)
        {
            SetSoundParams(InsideCockpit);

            if (Thrust < 0)
            {
                SoundCutOffEngine();
            }
            else if (Thrust > 0)
            {
                if (this.bEngineStarted == false)
                {
                    this.bEngineStarted = true;
                }
                _SoundRunningEngine(Thrust);
            }
            else
            {
                //Nothing to do
            }
        }
        private void _SoundRunningEngine(int Thrust)
        {
            RPM = RPMMin + (int)((Thrust / 100.0f) * (RPMMax - RPMMin));
            
            try
            {
                // A fresh cue receives the current RPM before it plays, so it starts at the right
                // pitch.
                if (CueRunningEngine != null && (CueRunningEngine.IsStopped == true || CueRunningEngine.IsStopping == true))
                {
                    //Get the cue from the sound bank for the first time, assign the pitch
                    this.CueRunningEngine = this.ACSoundBank.GetCue("EngineRunning");
                    this.CueRunningEngine.SetVariable("RPM", RPM);
                    this.CueRunningEngine.Apply3D(this.ACListener, this.ACEmitter);
                }

                if (CueRunningEngine.IsPlaying == false)
                {
                    //Start the thing
                    this.CueRunningEngine.Apply3D(this.ACListener, this.ACEmitter);
                    this.CueRunningEngine.Play();
                }
                else
                {
                    //Just update the pitch
                    this.CueRunningEngine.Apply3D(this.ACListener, this.ACEmitter);
                    // At steady thrust 50 the value 2300 is sent once and later calls skip
                    // SetVariable until the thrust changes.
                    if (RPM != previousRPM)
                    {
                        this.CueRunningEngine.SetVariable("RPM", RPM);
                        previousRPM = RPM;
                    }
                }
            }
            catch (System.InvalidOperationException)
            {
                //Do nothing here
            }
        }

        //This method is called when the aircraft gets shut down 
        private void SoundCutOffEngine()
        {
            // Stops both engine cues at once without a fade and marks the engine as not started;
            // the start sound is left to finish. The stopped cues are replaced with new ones on
            // the next positive-thrust call.
            this.bEngineStarted = false;
            if(CueStartnRunEngine.IsPlaying == true)
            {
                this.CueStartnRunEngine.Stop(AudioStopOptions.Immediate);
            }
            if (CueRunningEngine.IsPlaying == true)
            {
                this.CueRunningEngine.Stop(AudioStopOptions.Immediate);
            }
		}


        #region "Stall Warning"
        /// <summary>
        /// Can be called each frame while stalling: a warning that is already playing is left
        /// alone, so only one instance sounds. A stopped warning is replaced by a fresh cue, and it
        /// plays without 3D positioning.
        /// </summary>
        public void PlaySoundStallWarning()
        {

            try
            {
                if (CueStallWarning.IsPlaying == false && CueStallWarning != null)
                {
                    if (CueStallWarning.IsStopped == true || CueStallWarning.IsStopping == true)
                    {
                        //Get the cue from the sound bank again
                        this.CueStallWarning = this.ACSoundBank.GetCue("StallWarning");
                    }
                    if (CueStallWarning.IsPlaying == false)
                    {
                        //Start playing
                        this.CueStallWarning.Play();
                    }
                }
            }
            catch (System.InvalidOperationException)
            {
                //Do nothing here
            }
        }
        /// <summary>
        /// Stops the warning at once; the stopped cue is replaced the next time
        /// PlaySoundStallWarning runs.
        /// </summary>
        public void StopSoundStallWarning()
        {
            if (CueStallWarning != null)
            {
                if (CueStallWarning.IsPlaying == true)
                {
                    this.CueStallWarning.Stop(AudioStopOptions.Immediate);
                }

            }
        }
        #endregion

        #region "3D Settings"
        /// <summary>
        /// Stores the listener and emitter that later Apply3D calls and SetSoundParams use; engine
        /// cues that are not yet playing are positioned now so they start in the right place.
        /// </summary>
        public void Apply3DSound(ref AudioListener Listener, ref AudioEmitter Emitter)
        {
            this.bApply3DSound = true;
            this.ACListener = Listener;
            this.ACEmitter = Emitter;
            if (this.CueStartnRunEngine != null)
            {
                if (this.CueStartnRunEngine.IsPlaying == false)
                {
                    this.CueStartnRunEngine.Apply3D(this.ACListener, this.ACEmitter);
                }
            }
            if (this.CueRunningEngine != null)
            {
                if (this.CueRunningEngine.IsPlaying == false)
                {
                    this.CueRunningEngine.Apply3D(this.ACListener, this.ACEmitter);
                }
            }
        }
        /// <summary>
        /// Only clears the flag; the stored listener and emitter stay in use.
        /// </summary>
        public void Dispose3DSound()
        {
            this.bApply3DSound = false;
        }
        #endregion

        /// <summary>
        /// Inside the cockpit, the emitter and listener stored by Apply3DSound are put at the same
        /// origin with no velocity, so the engine is heard without distance falloff or Doppler
        /// shift. Outside, positions stay as the caller set them and only the outside volume is
        /// applied.
        /// </summary>
        private void SetSoundParams(Boolean InsideCockpit)
        {
            if (InsideCockpit)
            {
                //Inside
                this.InsideCockpit = true;
                this.ACEmitter.Position = new Vector3(0.0f, 0.0f, 0.0f);
                this.ACEmitter.Velocity = Vector3.Zero;
                this.ACListener.Position = new Vector3(0.0f, 0.0f, 0.0f);
                this.ACListener.Velocity = Vector3.Zero;
                this.CategoryEngine.SetVolume(this._VolumeInside);
            }
            else
            {
                //Outside
                this.InsideCockpit = false;
                this.CategoryEngine.SetVolume(this._VolumeOutside);
            }
        }
    }
}
