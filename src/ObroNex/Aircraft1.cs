/*
 * Simulates one aircraft as a rigid body built from many physical elements: it reads each
 * element's data from a length-prefixed binary buffer, joins the elements into a composition, and
 * derives the centre of gravity, inertia and weight. The expected call order is constructor (which
 * runs Init()), then Init(ref byte[], int), which ends in FinalizeInit, then InitializeSimulation,
 * then SimulationStep once per frame. Each step applies damage, then sums aerodynamic, thrust,
 * gravity, ground-friction and landing-gear spring forces, then integrates translation and
 * rotation and corrects for terrain penetration. PECAircraft holds the state that these stages
 * share: the orientation quaternions, velocities, forces and moments. The three Gear wheels carry
 * shock-absorber length and ground-contact flags from one step to the next. Parts in
 * PEStructureElements are advanced on their own path after the main body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FlightAdventure2;
using Microsoft.Xna.Framework.Graphics;
using ObroNex;

namespace ObroNex
{
	/// <summary>
	/// Names ending in _ac or _pe are body-frame vectors and names ending in _wd are world-frame
	/// vectors. Body to world always goes through PECAircraft.qOrientation_pe2wd and world to body
	/// through qOrientation_wd2pe. In the body frame the nose points toward negative X, since the
	/// spinner contact point is at X = 0 and the tail at X ≈ 9.8.
	/// </summary>
	public class Aircraft1
	{
        #region Enumerations

        /// <summary>
        /// Each member is a distinct power of two, so values can be OR-combined, and each cast to
        /// long is a unique key in PECAircraft. The 28 members from FuselageMotor to RudderLower
        /// are the ones indexed by MapeSE2Index.
        /// </summary>
        [FlagsAttribute]
        public enum EStructureElements
        {
            Null = 0,
            FuselageMotor = 1,           //2^0
            FuselageCockpit = 2,      //2^1
            FuselageTailStart = 4,    //2^2
            FuselageTailEnd = 8,          //2^3

            WingRightFuselageSection = 16,     //2^4
            WingRightFlapSection = 32,          //2^5
            WingRightAileronSection = 64,     //2^6
            WingRightTipSection = 128,           //2^7
            WingRightFlap = 256,                       //2^8
            WingRightAileron = 512,                 //2^9

            WingLeftFuselageSection = 1024,    //2^10
            WingLeftFlapSection = 2048,         //2^11
            WingLeftAileronSection = 4096,    //2^12
            WingLeftTipSection = 8192,          //2^13
            WingLeftFlap = 16384,                   //2^14
            WingLeftAileron = 32768,              //2^15

            RudderTipSection = 65536,              //2^16
            RudderFuselageSection = 131072,     //2^17
            Rudder = 262144,                             //2^18

            ElevatorRightFuselageSection = 524288,    //2^19
            ElevatorRightTipSection = 1048576,          //2^20
            ElevatorLeftFuselageSection = 2097152,    //2^21
            ElevatorLeftTipSection = 4194304,          //2^22
            Elevator = 8388608,                                  //2^23

            GearLeftWheel = 16777216,        //2^24
            GearRightWheel = 33554432,       //2^25
            GearCenterWheel = 67108864,     //2^26

            RudderLower = 134217728,             //2^27

            /// <summary>
            /// Composition and None have no entry in MapeSE2Index or SEEnums. None is the starting
            /// value of eSEDamage, meaning no damaged part has been recorded yet.
            /// </summary>
            Composition = 268435456,             //2^28
            None = 536870912,                        //2^29
        };
        #endregion

        #region Globals
        /// <summary>
        /// Running sum of every TimeStep passed to SimulationStep since the last Init().
        /// </summary>
        double SimulationTime;
		/// <summary>
		/// Captured in Init(); SimulationStepAircraft and SimulationStepSeperatedAircraftParts read
		/// air density through it, so Init() must run before any step.
		/// </summary>
		PhysicsHelper PHInstance;
		#endregion

		#region Public Members
		/// <summary>
		/// The setter forwards the flag to InternalDamageModel so the aircraft and its damage model
		/// never disagree; code inside this class must assign the property, not the backing field,
		/// to keep that link.
		/// </summary>
		public bool InternalDamageModelActive {
			get{return _InternalDamageModelActive;}
			set{
				_InternalDamageModelActive = value;
				InternalDamageModel.DamageModelActive = _InternalDamageModelActive;
			}
		}
        // aircraft attributes ac-coordinate system
        private Vector3 TotalFrictionForce_sf { get; set; }
        private Vector3 TotalFrictionForce_ac { get; set; }
        /// <summary>
        /// Init() stores gravity per unit mass here. FinalizeInit then multiplies it by
        /// PECAircraft.Mass, so it holds a force only after FinalizeInit, and each further
        /// FinalizeInit call multiplies it again.
        /// </summary>
        public Vector3 GravityForce_wd { get; set; }
        /// <summary>
        /// X is roll rate, Y is yaw rate and Z is pitch rate, matching how CalculateRotation pairs
        /// the damping values with the components.
        /// </summary>
        public Vector3 AngularVelocity_ac;
        /// <summary>
        /// This is a field, not an auto-property, so CalculateTranslation can clamp Position_wd.X
        /// and Position_wd.Z in place; a struct returned by a property getter cannot have its
        /// components assigned.
        /// </summary>
        public Vector3 Position_wd;
        /// <summary>
        /// The world position rotated into body axes, not an offset from any point on the aircraft.
        /// </summary>
        public Vector3 Position_ac;

        public Vector3 Velocity_wd { get; set; }
        public Vector3 Velocity_ac { get; set; }
        private Vector3 _Thrust_ac;
        /// <summary>
        /// While ZeroThrust is true every assignment is dropped, so the thrust present when
        /// ZeroThrust was set keeps acting until InitializeSimulation clears the flag.
        /// </summary>
        public Vector3 Thrust_ac {
            get
            {
                return _Thrust_ac;
            }
            set
            {
                if (!ZeroThrust)
                {
                    _Thrust_ac = value;
                }
            }
        }
        public Vector3 Thrust_wd { get; set; }
        /// <summary>
        /// Init() sets this to (-18500, 0, 0). Because both thrust values point along negative X,
        /// Thrust_ac.X / ThrustMax_ac.X gives a positive throttle fraction, for example -9250 /
        /// -18500 = 0.5. That fraction drives MillingEffectFactor and the slipstream.
        /// </summary>
        public Vector3 ThrustMax_ac { get; set; }
        public Vector3 ThrustMax_wd { get; set; }

		private float _RudderDeflection;
		/// <summary>
		/// Clamped to [-30, 30] degrees; for example 42 is stored as 30.
		/// </summary>
		public float RudderDeflection {
			get { return _RudderDeflection;}
			set {
				if( value < -30f){
					_RudderDeflection = -30f;
				} else if (value > 30f){
					_RudderDeflection = 30f;
				} else {
					_RudderDeflection = value;
				}
			}
		}

		private float _ElevatorDeflection; // elevator deflection in degrees
		/// <summary>
		/// Trim is added before clamping, so the stored value already includes trim and lies in
		/// [-30, 20]. Example: Trim 5 and input 18 gives 23, which is stored as 20. Changing Trim
		/// alone does not move this value; it changes only on the next assignment.
		/// </summary>
		public float ElevatorDeflection {
			get { return _ElevatorDeflection;}
			set {
				if( value+_Trim > 20f){
					_ElevatorDeflection = 20f;
				} else if (value +_Trim < -30f){
					_ElevatorDeflection = -30f;
				} else {
					_ElevatorDeflection = value + _Trim;
				}
			}
		}

		private float _AileronsDeflection;
		/// <summary>
		/// Clamped to [-45, 45] degrees. SetDeflections feeds it with opposite signs to the right
		/// and left aileron wing sections.
		/// </summary>
		public float AileronsDeflection {
			get { return _AileronsDeflection;}
			set {
				if( value < -45f){
					_AileronsDeflection = -45f;
				} else if (value > 45f){
					_AileronsDeflection = 45f;
				} else {
					_AileronsDeflection = value;
				}
			}
		}

		private float _FlapsDeflection;
		/// <summary>
		/// Only the upper limit applies: anything below 47 is stored as given, and 47 or more is
		/// stored as 47.
		/// </summary>
		public float FlapsDeflection {
			get { return _FlapsDeflection;}
			set {
				if( value < 47f){
					_FlapsDeflection = value;
				} else {
					_FlapsDeflection = 47f;
				}
			}
		}

		private float _Trim; // trim setting in degrees
		/// <summary>
		/// Clamped to [-20, 20] degrees. It takes effect only through the ElevatorDeflection
		/// setter.
		/// </summary>
		public float Trim {
			get { return _Trim; }
			set {
				if( value > 20f){
					_Trim = 20f;
				} else if (value < -20f){
					_Trim = -20f;
				} else {
					_Trim = value;
				}
			}
		}

		public float ClWingFuselage { get; set; }
		public float ClWingFlap { get; set; }
		public float ClWingAileron { get; set; }

		private Polars.EStallWarning _eStallWarning;
		/// <summary>
		/// Reports None whenever the longitudinal body speed is below 1, whatever was last stored.
		/// SimulationStepAircraft refreshes the stored value from the left aileron wing section as
		/// long as that section is not fatally damaged.
		/// </summary>
		public Polars.EStallWarning eStallWarning {
			get {
				if(Math.Abs(Velocity_ac.X) < 1f)
					return Polars.EStallWarning.None;
				else
					return _eStallWarning;
			}
		}
			
		public double AoARightWingFuselage { get; set; }
		public double AoARightWingFlap { get; set; }
		public double AoARightWingAileron { get; set; }
		public double AoARightWingTip { get; set; }
		public double AoALeftWingFuselage { get; set; }
		public double AoALeftWingFlap { get; set; }
		public double AoALeftWingAileron { get; set; }
		public double AoALeftWingTip { get; set; }
		public double AoAElevatorRightFuselage { get; set; }
		public double AoAElevatorRightTip { get; set; }
		public double AoAElevatorLeftFuselage { get; set; }
		public double AoAElevatorLeftTip { get; set; }
		public double AoARudderFuselage { get; set; }
		public double AoARudderTip { get; set; }
		/// <summary>
		/// Valid only after FinalizeInit has called PECAircraft.CalculateCoG.
		/// </summary>
		public Vector3 CoG_ac { get { return PECAircraft.CoG_pe; } }
		/// <summary>
		/// Copies of the ground heights passed to SimulationStepAircraft.
		/// CalculateSurfaceTransformation reads them later in the same step.
		/// </summary>
		private float GroundHeightWheelCenter_wd;
		private float GroundHeightWheelLeft_wd;
		private float GroundHeightWheelRight_wd;
		/// <summary>
		/// Attitude in degrees, rebuilt from qOrientation_pe2wd by CalculateRollPitchYaw after each
		/// aircraft step.
		/// </summary>
		public float Roll { get; set;}
		public float Pitch { get; set;}
		public float Yaw { get; set;}
		#endregion

		#region Test2
		public bool test_ignoreSpeed = false;
		#endregion

		#region Test
		/// <summary>
		/// When false, SetDeflections skips the flap and control-surface overspeed checks, so the
		/// Vfe and Va tickers are not advanced by this class.
		/// </summary>
		public bool DamageControlSurfaces = true;
		DamageModel InternalDamageModel = new DamageModel();
		private bool _InternalDamageModelActive = true;
		#endregion

		#region debug
		public bool LowSpeedCollision = false;
		#endregion

		#region Airdrome
		/// <summary>
		/// World-space bounds that CalculateTranslation clamps Position_wd to: X in [-30720,
		/// 112640] and Z in [-112640, 30720]. The factor 10 matches the division by 10.0 used
		/// whenever the terrain is sampled.
		/// </summary>
		int MaxX = 256 * 44 * 10; // 10 == hScale
		int MinX = -256 * 12 * 10;
		int MaxZ = 256 * 12 * 10;
		int MinZ = -256 * 44 * 10;
		#endregion

		#region Training
		/// <summary>
		/// Both flags are cleared by InitializeSimulation. ZeroDamping makes CalaculateDampFactor
		/// zero the roll and yaw damping values.
		/// </summary>
		public bool ZeroThrust = false;
		public bool ZeroDamping = false;
		#endregion

		#region AircraftDamping
		/// <summary>
		/// The yaw and pitch base values are added to a speed-dependent term in
		/// CalaculateDampFactor.
		/// </summary>
		public float RollDampingBaseValue = 5000;
		public float PitchDampingBaseValue = 20000;
		public float YawDampingBaseValue = 10000;
		/// <summary>
		/// Recomputed by CalaculateDampFactor at the start of every CalculateRotation call, so
		/// values written here from outside last only until the next step.
		/// </summary>
		public float RollDampingValue = 0;
		public float PitchDampingValue = 0;
		public float YawDampingValue = 0;
		#endregion

		#region PhysicalElements

		/// <summary>
		/// Each element is filled from its own record in Init(ref byte[], int) and added to
		/// PECAircraft under its enum key in FinalizeInit.
		/// </summary>
		PhysicalLiftElement WingRightFuselageSection = new PhysicalLiftElement();
		PhysicalLiftElement WingRightFlapSection = new PhysicalLiftElement();
		PhysicalLiftElement WingRightAileronSection = new PhysicalLiftElement();
		PhysicalLiftElement WingRightTipSection = new PhysicalLiftElement();

		PhysicalLiftElement WingLeftFuselageSection = new PhysicalLiftElement();
		PhysicalLiftElement WingLeftFlapSection = new PhysicalLiftElement();
		PhysicalLiftElement WingLeftAileronSection = new PhysicalLiftElement();
		PhysicalLiftElement WingLeftTipSection = new PhysicalLiftElement();

		PEFuselageMotor FuselageMotor = new PEFuselageMotor();
		PEFuselageCockpit FuselageCockpit = new PEFuselageCockpit();
		PEFuselageTailStart FuselageTailStart = new PEFuselageTailStart();
		PEFuselageTailEnd FuselageTailEnd = new PEFuselageTailEnd();

		PhysicalLiftElement RightElevatorFuselage = new PhysicalLiftElement();
		PhysicalLiftElement RightElevatorTip = new PhysicalLiftElement();
		PhysicalLiftElement LeftElevatorFuselage = new PhysicalLiftElement();
		PhysicalLiftElement LeftElevatorTip = new PhysicalLiftElement();

		/// <summary>
		/// Public, unlike the other lift elements, so code outside this class can reach the rudder
		/// sections directly.
		/// </summary>
		public PhysicalLiftElement RudderFuselage = new PhysicalLiftElement();
		public PhysicalLiftElement RudderTip = new PhysicalLiftElement();
		PERudderLower RudderLower = new PERudderLower();

		/// <summary>
		/// Movable surfaces and the wheel elements below are added to the composition, but
		/// FinalizeInit marks them bExclude.
		/// </summary>
		PhysicalElement Rudder = new PhysicalElement();
		PhysicalElement Elevator = new PhysicalElement();
		PhysicalElement RightFlap = new PhysicalElement();
		PhysicalElement RightAileron = new PhysicalElement();
		PhysicalElement LeftFlap = new PhysicalElement();
		PhysicalElement LeftAileron = new PhysicalElement();

		/// <summary>
		/// Holds the three Wheel states (center, left, right). The suspension and penetration
		/// methods here update them in place through ref parameters.
		/// </summary>
		public Gear3W Gear = new Gear3W();
		PhysicalElement GearRight = new PhysicalElement();
		PhysicalElement GearLeft = new PhysicalElement();
		PhysicalElement GearCenter = new PhysicalElement();
		/// <summary>
		/// When true, each step clears all ground-contact counters and the main-wheel damage and
		/// contact flags, and skips every wheel position update.
		/// </summary>
		public bool bGearUp = false;

		/// <summary>
		/// Each flag makes sure a main wheel's fatal damage is reported to the damage model once.
		/// Nothing in this class sets them back to false.
		/// </summary>
		private bool GearRightDamageChecked= false;
        private bool GearLeftDamageChecked = false;
        private bool GearCenterDamageChecked = false;

		/// <summary>
		/// nGroundContactCount is the number of wheels touching (0 to 3), and eGroundContact is the
		/// sum of their Gear3W.GroundContact values. Both are rebuilt at the end of a step by
		/// CorrectWheelGroundPenetration and read at the start of the next one, so the gear forces
		/// use contact state that is one step old.
		/// </summary>
		public int nGroundContactCount = 0;
		public int eGroundContact = 0;

		public PhysicalElementComposition PECAircraft = new PhysicalElementComposition();

		/// <summary>
		/// Parts held outside the main composition. SimulationStep advances them only while the
		/// list is non-empty.
		/// </summary>
		public List<PhysicalElement> PEStructureElements = new List<PhysicalElement>();
        
		#endregion

		#region AntiVibration
		/// <summary>
		/// Counter and force sums for AntiVibration's 30-tick averaging. They persist between steps
		/// and are reset whenever the at-rest conditions fail.
		/// </summary>
		private int nVibCounter = 0;
		private Vector3 ForceWL = Vector3.Zero;
		private Vector3 ForceWR = Vector3.Zero;
		private Vector3 ForceWF = Vector3.Zero;
		#endregion

		#region WingData
		/// <summary>
		/// Used with WingEfficiency to build the induced drag factor 1/(π·e·AR) = 1/(π·0.99·5.90) ≈
		/// 0.0545, which is given to every lift element.
		/// </summary>
		float AspectRatio = 5.90f; //(b*b)/S
		float WingEfficiency = 0.99f;
		#endregion

		#region StructuralDamage
		/// <summary>
		/// All these arrays have 28 slots, indexed by the values in MapeSE2Index; SEEnums maps an
		/// index back to its enum, so SEEnums[i] and MapeSE2Index agree for every i.
		/// </summary>
		public bool[] DamagedStructurElements = new bool[28];
		public EStructureElements[] SEEnums = new EStructureElements[28];
		public Vector3[] DSEPositions_wd = new Vector3[28];
        public Quaternion[] DSEOrientations_wd = new Quaternion[28];
        public Vector3[] DSECentersOfGravity_pe = new Vector3[28];
        public Vector3[] DSEVelocities_wd = new Vector3[28];
		/// <summary>
		/// Passed unchanged to every separated part's SimulationStep.
		/// </summary>
		public Vector3 smoothingCorrection = new Vector3(0); // correction vector for smoothing aircraft collision
		/// <summary>
		/// damaged structure element contained in damaged composition
		/// </summary>
		public EStructureElements eSEDamage = EStructureElements.None;
		/// <summary>
		/// Init() fills this with Add, so Init() must run only once per instance; a second call
		/// would throw on the duplicate keys.
		/// </summary>
		public Dictionary<EStructureElements, int> MapeSE2Index = new Dictionary<EStructureElements, int>();
		#endregion

		/// <summary>
		/// Both are cleared by InitializeSimulation.
		/// </summary>
		public bool fubar = false;
		public bool fire = false;

		/// <summary>
		/// Set in SetDeflections as damage-ticker counts divided by 330; for example, a ticker of
		/// 165 gives 0.5.
		/// </summary>
		public float VfeWarning = 0;
		public float VaWarning = 0;

		/// <summary>
		/// recHeight is the terrain height under the aircraft plus 50. bAdHack is true when the
		/// aircraft is above that height, and SimulationStep skips DoDamage while it is true.
		/// </summary>
		public float recHeight = 0;
		public bool bAdHack = false;

		#region Initialization
		/// <summary>
		/// Running Init() here means the index maps, defaults and PHInstance exist before any
		/// binary data is loaded.
		/// </summary>
		public Aircraft1()
		{
			Init();
		}

		/// <summary>
		/// Resets motion state and control settings and builds the enum/index tables. It also gives
		/// every lift and control element the same critical contact-point surface velocity.
		/// </summary>
		public void Init()
		{
			TotalFrictionForce_sf = new Vector3();
			TotalFrictionForce_ac = new Vector3();
			GravityForce_wd = new Vector3();

			Velocity_wd = new Vector3();
			Velocity_ac = new Vector3();
			AngularVelocity_ac = new Vector3();
			Position_wd = new Vector3();
			Position_ac = new Vector3();
			// This goes through the Thrust_ac setter, so the reset is ignored if ZeroThrust is
			// already true.
			Thrust_ac = new Vector3();
            Thrust_wd = new Vector3();
			ThrustMax_ac = new Vector3(-18500f, 0, 0);
            ThrustMax_wd = new Vector3();

			Velocity_ac = Vector3.Zero;
			Velocity_wd = Vector3.Zero;
			AngularVelocity_ac = Vector3.Zero;
			SimulationTime = 0.0;

			Thrust_ac = Vector3.Zero;
			Thrust_wd = Vector3.Zero;

			GravityForce_wd = Vector3.Zero;
			// Gravity per unit mass along world -Y; FinalizeInit turns it into a weight force.
			GravityForce_wd = Vector3.Multiply(Vector3.UnitY, (float)-PhysicsHelper.g); 
			RudderDeflection = 0;
			AileronsDeflection = 0;
			FlapsDeflection = 0;
			// The setter adds _Trim, so this stores the current trim (clamped) rather than a true
			// zero.
			ElevatorDeflection = 0;

			ClWingAileron = 0;
			ClWingFlap = 0;
			ClWingFuselage = 0;

			_eStallWarning = Polars.EStallWarning.None;
			Roll = 0f;
			Pitch = 0f;
			Yaw = 0f;

            #region structural damage related
            // Index order here must match the SEEnums assignments below, because each index is
            // used both ways through the damage arrays.
            MapeSE2Index.Add(Aircraft1.EStructureElements.FuselageMotor, 0);
            MapeSE2Index.Add(Aircraft1.EStructureElements.FuselageCockpit, 1);
            MapeSE2Index.Add(Aircraft1.EStructureElements.FuselageTailStart, 2);
            MapeSE2Index.Add(Aircraft1.EStructureElements.FuselageTailEnd, 3);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingRightFuselageSection, 4);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingRightFlapSection, 5);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingRightAileronSection, 6);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingRightTipSection, 7);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingRightFlap, 8);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingRightAileron, 9);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingLeftFuselageSection, 10);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingLeftFlapSection, 11);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingLeftAileronSection, 12);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingLeftTipSection, 13);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingLeftFlap, 14);
            MapeSE2Index.Add(Aircraft1.EStructureElements.WingLeftAileron, 15);
            MapeSE2Index.Add(Aircraft1.EStructureElements.RudderTipSection, 16);
            MapeSE2Index.Add(Aircraft1.EStructureElements.RudderFuselageSection, 17);
            MapeSE2Index.Add(Aircraft1.EStructureElements.Rudder, 18);
            MapeSE2Index.Add(Aircraft1.EStructureElements.ElevatorRightFuselageSection, 19);
            MapeSE2Index.Add(Aircraft1.EStructureElements.ElevatorRightTipSection, 20);
            MapeSE2Index.Add(Aircraft1.EStructureElements.ElevatorLeftFuselageSection, 21);
            MapeSE2Index.Add(Aircraft1.EStructureElements.ElevatorLeftTipSection, 22);
            MapeSE2Index.Add(Aircraft1.EStructureElements.Elevator, 23);
            MapeSE2Index.Add(Aircraft1.EStructureElements.GearLeftWheel, 24);
            MapeSE2Index.Add(Aircraft1.EStructureElements.GearRightWheel, 25);
            MapeSE2Index.Add(Aircraft1.EStructureElements.GearCenterWheel, 26);
            MapeSE2Index.Add(Aircraft1.EStructureElements.RudderLower, 27);

            SEEnums[0] = EStructureElements.FuselageMotor;
            SEEnums[1] = EStructureElements.FuselageCockpit;
            SEEnums[2] = EStructureElements.FuselageTailStart;
            SEEnums[3] = EStructureElements.FuselageTailEnd;
            SEEnums[4] = EStructureElements.WingRightFuselageSection;
            SEEnums[5] = EStructureElements.WingRightFlapSection;
            SEEnums[6] = EStructureElements.WingRightAileronSection;
            SEEnums[7] = EStructureElements.WingRightTipSection;
            SEEnums[8] = EStructureElements.WingRightFlap;
            SEEnums[9] = EStructureElements.WingRightAileron;
            SEEnums[10] = EStructureElements.WingLeftFuselageSection;
            SEEnums[11] = EStructureElements.WingLeftFlapSection;
            SEEnums[12] = EStructureElements.WingLeftAileronSection;
            SEEnums[13] = EStructureElements.WingLeftTipSection;
            SEEnums[14] = EStructureElements.WingLeftFlap;
            SEEnums[15] = EStructureElements.WingLeftAileron;
            SEEnums[16] = EStructureElements.RudderTipSection;
            SEEnums[17] = EStructureElements.RudderFuselageSection;
            SEEnums[18] = EStructureElements.Rudder;
            SEEnums[19] = EStructureElements.ElevatorRightFuselageSection;
            SEEnums[20] = EStructureElements.ElevatorRightTipSection;
            SEEnums[21] = EStructureElements.ElevatorLeftFuselageSection;
            SEEnums[22] = EStructureElements.ElevatorLeftTipSection;
            SEEnums[23] = EStructureElements.Elevator;
            SEEnums[24] = EStructureElements.GearLeftWheel;
            SEEnums[25] = EStructureElements.GearRightWheel;
            SEEnums[26] = EStructureElements.GearCenterWheel;
            SEEnums[27] = EStructureElements.RudderLower;
            #endregion

			// Cached singleton; RHO_dyn is evaluated against altitude through it.
			PHInstance = PhysicsHelper.Instance;

			#region Training
			// Every aerodynamic and control element gets the same threshold of 30. How
			// PhysicalElement uses it is decided inside that class.
			WingRightFuselageSection.CriticalCPSurfaceVelocityMagnitude = 30f;
			WingRightFlapSection.CriticalCPSurfaceVelocityMagnitude = 30f;
			WingRightAileronSection.CriticalCPSurfaceVelocityMagnitude = 30f;
			WingRightTipSection.CriticalCPSurfaceVelocityMagnitude = 30f;

			WingLeftFuselageSection.CriticalCPSurfaceVelocityMagnitude = 30f;
			WingLeftFlapSection.CriticalCPSurfaceVelocityMagnitude = 30f;
			WingLeftAileronSection.CriticalCPSurfaceVelocityMagnitude = 30f;
			WingLeftTipSection.CriticalCPSurfaceVelocityMagnitude = 30f;

			RudderFuselage.CriticalCPSurfaceVelocityMagnitude = 30f;
			RudderTip.CriticalCPSurfaceVelocityMagnitude = 30f;
			RudderLower.CriticalCPSurfaceVelocityMagnitude = 30f;

			Rudder.CriticalCPSurfaceVelocityMagnitude = 30f;
			Elevator.CriticalCPSurfaceVelocityMagnitude = 30f;
			RightFlap.CriticalCPSurfaceVelocityMagnitude = 30f;
			RightAileron.CriticalCPSurfaceVelocityMagnitude = 30f;
			LeftFlap.CriticalCPSurfaceVelocityMagnitude = 30f;
			LeftAileron.CriticalCPSurfaceVelocityMagnitude = 30f;
			#endregion
        }

        /// <summary>
        /// Read Aircraft Data from Binary File
        /// </summary>
        /// <param name="b">binary array</param>
        /// <param name="index">startingpos in the array</param>
        public void Init(ref byte[] b, int index)
        {
            // Each record is a 4-byte Int32 length (in the platform's byte order) followed by that
            // many payload bytes. The element reads from index + 4, and index moves on by length +
            // 4. Example: a length of 120 at index 0 means the payload starts at 4 and the next
            // length is at 124. The fixed record order is: right wing sections, left wing
            // sections, fuselage, elevator sections, rudder sections, gear, then rudder, elevator,
            // right aileron, right flap, left aileron, left flap, and the three gear wheels.
            int bytelength = 0;
            bytelength = BitConverter.ToInt32(b, index);
            WingRightFuselageSection.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            WingRightFlapSection.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            WingRightAileronSection.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            WingRightTipSection.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            WingLeftFuselageSection.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            WingLeftFlapSection.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            WingLeftAileronSection.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            WingLeftTipSection.Init(ref b, index + 4);
            index = index + bytelength + 4;

            // Computed once and given to every lift section loaded so far; the elevator and rudder
            // sections receive the same value after they are read.
            float tmp = (float)(1 / ((Math.PI * WingEfficiency * AspectRatio)));
			WingRightFuselageSection.InducedDragFactor = tmp;
			WingRightFlapSection.InducedDragFactor = tmp;
			WingRightAileronSection.InducedDragFactor = tmp;
			WingRightTipSection.InducedDragFactor = tmp;

			WingLeftFuselageSection.InducedDragFactor = tmp;
			WingLeftFlapSection.InducedDragFactor = tmp;
			WingLeftAileronSection.InducedDragFactor = tmp;
			WingLeftTipSection.InducedDragFactor = tmp;

            bytelength = BitConverter.ToInt32(b, index);
            FuselageMotor.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            FuselageCockpit.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            FuselageTailStart.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            FuselageTailEnd.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            RightElevatorFuselage.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            RightElevatorTip.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            LeftElevatorFuselage.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            LeftElevatorTip.Init(ref b, index + 4);
            index = index + bytelength + 4;

			RightElevatorFuselage.InducedDragFactor = tmp;
			RightElevatorTip.InducedDragFactor = tmp;
			LeftElevatorFuselage.InducedDragFactor = tmp;
			LeftElevatorTip.InducedDragFactor = tmp;

            bytelength = BitConverter.ToInt32(b, index);
            RudderFuselage.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            RudderTip.Init(ref b, index + 4);
            index = index + bytelength + 4;

			RudderFuselage.InducedDragFactor = tmp;
			RudderTip.InducedDragFactor = tmp;

            bytelength = BitConverter.ToInt32(b, index);
            // The Gear3W record supplies GearData, whose design wheel coordinates and radii
            // FinalizeInit and CalculateSurfaceTransformation use later.
            Gear.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            Rudder.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            Elevator.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            RightAileron.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            RightFlap.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            LeftAileron.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            LeftFlap.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            GearRight.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            GearLeft.Init(ref b, index + 4);
            index = index + bytelength + 4;

            bytelength = BitConverter.ToInt32(b, index);
            GearCenter.Init(ref b, index + 4);
            index = index + bytelength + 4;

            // Must run after every record is read, because it builds the composition and mass
            // properties from the loaded elements.
            FinalizeInit();
        }
        /// <summary>
        /// calculate several other values after reading in aircraft data
        /// </summary>
        public void FinalizeInit()
        {
            // These flags are set before CalculateCoG and CalculateInertia run below, so those
            // calls already see the surfaces and wheels as excluded.
            Rudder.bExclude = true;
            Elevator.bExclude = true;
            RightAileron.bExclude = true;
            RightFlap.bExclude = true;
            LeftAileron.bExclude = true;
            LeftFlap.bExclude = true;

            GearRight.bExclude = true; // ignores elements in composition calculations
            GearLeft.bExclude = true; // ignores elements in composition calculations
            GearCenter.bExclude = true; // ignores elements in composition calculations

            // Keys are the enum values cast to long. SetSlipStreamEffect later finds the elevator
            // and rudder sections by these same keys, so each key may be added only once.
            PECAircraft.AddPE((long)EStructureElements.WingRightFuselageSection,WingRightFuselageSection);
            PECAircraft.AddPE((long)EStructureElements.WingRightFlapSection, WingRightFlapSection);
            PECAircraft.AddPE((long)EStructureElements.WingRightAileronSection, WingRightAileronSection);
            PECAircraft.AddPE((long)EStructureElements.WingRightTipSection, WingRightTipSection);

            PECAircraft.AddPE((long)EStructureElements.WingLeftFuselageSection, WingLeftFuselageSection);
            PECAircraft.AddPE((long)EStructureElements.WingLeftFlapSection, WingLeftFlapSection);
            PECAircraft.AddPE((long)EStructureElements.WingLeftAileronSection, WingLeftAileronSection);
            PECAircraft.AddPE((long)EStructureElements.WingLeftTipSection, WingLeftTipSection);

            PECAircraft.AddPE((long)EStructureElements.FuselageMotor, FuselageMotor);
            PECAircraft.AddPE((long)EStructureElements.FuselageCockpit, FuselageCockpit);
            PECAircraft.AddPE((long)EStructureElements.FuselageTailStart, FuselageTailStart);
            PECAircraft.AddPE((long)EStructureElements.FuselageTailEnd, FuselageTailEnd);

            PECAircraft.AddPE((long)EStructureElements.ElevatorRightFuselageSection, RightElevatorFuselage);
            PECAircraft.AddPE((long)EStructureElements.ElevatorRightTipSection, RightElevatorTip);
            PECAircraft.AddPE((long)EStructureElements.ElevatorLeftFuselageSection, LeftElevatorFuselage);
            PECAircraft.AddPE((long)EStructureElements.ElevatorLeftTipSection, LeftElevatorTip);

            PECAircraft.AddPE((long)EStructureElements.RudderFuselageSection, RudderFuselage);
            PECAircraft.AddPE((long)EStructureElements.RudderTipSection, RudderTip);

            PECAircraft.AddPE((long)EStructureElements.WingRightFlap, RightFlap);
            PECAircraft.AddPE((long)EStructureElements.WingRightAileron, RightAileron);
            PECAircraft.AddPE((long)EStructureElements.WingLeftFlap, LeftFlap);
            PECAircraft.AddPE((long)EStructureElements.WingLeftAileron, LeftAileron);

            PECAircraft.AddPE((long)EStructureElements.Rudder, Rudder);
            PECAircraft.AddPE((long)EStructureElements.Elevator, Elevator);

            PECAircraft.AddPE((long)EStructureElements.GearRightWheel, GearRight);
            PECAircraft.AddPE((long)EStructureElements.GearLeftWheel, GearLeft);
            PECAircraft.AddPE((long)EStructureElements.GearCenterWheel, GearCenter);

            // Collision probe points in design coordinates, with the spinner at the origin, X
            // running aft and Y up. Right-side points have negative Z and left-side points the
            // mirrored positive Z.
            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPSpinner, new ContactPoint(new Vector3(0f, 0f, 0f),
                ContactPoint.CPLocation.CPSpinner));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPEngineFrontBelly, new ContactPoint(new Vector3(0.765f, -0.491f, 0),
                ContactPoint.CPLocation.CPEngineFrontBelly));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPEngineRearBelly, new ContactPoint(new Vector3(2.259f, -0.793f, 0),
                ContactPoint.CPLocation.CPEngineRearBelly));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPRadiatorBellyFront, new ContactPoint(new Vector3(4.377f, -1.074f, 0),
                ContactPoint.CPLocation.CPRadiatorBellyFront));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPRadiatorBellyRear, new ContactPoint(new Vector3(5.135f, -1.077f, 0),
                ContactPoint.CPLocation.CPRadiatorBellyRear));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPTailBelly, new ContactPoint(new Vector3(9.339f, -0.183f, 0),
                ContactPoint.CPLocation.CPTailBelly));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPTailBack, new ContactPoint(new Vector3(9.793f, 0.265f, 0),
                ContactPoint.CPLocation.CPTailBack));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPRudderRear, new ContactPoint(new Vector3(9.5f, 1.641f, 0),
                ContactPoint.CPLocation.CPRudderRear));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPRudderFront, new ContactPoint(new Vector3(8.881f, 1.663f, 0),
                ContactPoint.CPLocation.CPRudderFront));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPCockpit, new ContactPoint(new Vector3(4.400f, 0.964f, 0),
                ContactPoint.CPLocation.CPCockpit));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPEngineUpper, new ContactPoint(new Vector3(1.617f, 0.508f, 0),
                ContactPoint.CPLocation.CPEngineUpper));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPWingRightFront, new ContactPoint(new Vector3(3.319f, -0.208f, -5.529f),
                ContactPoint.CPLocation.CPWingRightFront));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPWingRightRear, new ContactPoint(new Vector3(4.346f, -0.208f, -5.459f),
                ContactPoint.CPLocation.CPWingRightRear));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPElevatorRightFront, new ContactPoint(new Vector3(8.201f, 0.337f, -1.942f),
                ContactPoint.CPLocation.CPElevatorRightFront));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPElevatorRightRear, new ContactPoint(new Vector3(8.885f, 0.337f, -1.900f),
                ContactPoint.CPLocation.CPElevatorRightRear));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPElevatorLeftRear, new ContactPoint(new Vector3(8.885f, 0.337f, 1.900f),
                ContactPoint.CPLocation.CPElevatorLeftRear));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPElevatorLeftFront, new ContactPoint(new Vector3(8.201f, 0.337f, 1.942f),
                ContactPoint.CPLocation.CPElevatorLeftFront));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPWingLeftRear, new ContactPoint(new Vector3(4.346f, -0.208f, 5.459f),
                ContactPoint.CPLocation.CPWingLeftRear));

            PECAircraft.ContactPoints.Add(ContactPoint.CPLocation.CPWingLeftFront, new ContactPoint(new Vector3(3.319f, -0.208f, 5.529f),
                ContactPoint.CPLocation.CPWingLeftFront));

            // Must come before the gear offsets below, which subtract the CoG it computes.
            PECAircraft.CalculateCoG(0.0f, new Vector3());

            // Turns design-frame shock-absorber mount points into offsets from the centre of
            // gravity. For example, a CoG at (3, 0, 0) and a mount at (2, -0.5, 0) give (-1, -0.5,
            // 0).
            Gear.WheelCenter.vCGShockAbsorberWheelUpperPos_ac = Gear.WheelCenter.vDCShockAbsorberWheelUpperPos_ac - PECAircraft.CoG_pe;
            Gear.WheelLeft.vCGShockAbsorberWheelUpperPos_ac = Gear.WheelLeft.vDCShockAbsorberWheelUpperPos_ac - PECAircraft.CoG_pe;
            Gear.WheelRight.vCGShockAbsorberWheelUpperPos_ac = Gear.WheelRight.vDCShockAbsorberWheelUpperPos_ac - PECAircraft.CoG_pe;

            // Wheel centres get the same CoG-relative conversion. InitGear later measures
            // shock-absorber base lengths between these points and the mounts.
            Gear.WheelCenter.vCGWheelPos_ac = Gear.GearData.vDesignCoordinatesWheelCenter_ac - PECAircraft.CoG_pe;
            Gear.WheelLeft.vCGWheelPos_ac = Gear.GearData.vDesignCoordinatesWheelLeft_ac - PECAircraft.CoG_pe;
            Gear.WheelRight.vCGWheelPos_ac = Gear.GearData.vDesignCoordinatesWheelRight_ac - PECAircraft.CoG_pe;            

            // Inertia is computed after the CoG so it refers to the final centre. Gravity is
            // scaled by the composition mass only here.
            PECAircraft.CalculateInertia();
            GravityForce_wd = GravityForce_wd * PECAircraft.Mass;

            // Marks all 28 structural elements as intact.
            for (int i = 0; i < DamagedStructurElements.Length; i++)
            {
                DamagedStructurElements[i] = false;
            }
        }

        /// <summary>
        /// read Polar Data from Binary File
        /// </summary>
        /// <param name="b">binary array</param>
        /// <param name="index">startingpos in the array</param>
        /// <returns>Polars</returns>
        private Polars GetPolars(ref byte[] b, int index)
        {
            // Builds a new Polars object and lets it parse itself from the buffer starting at
            // index.
            Polars newPolars = new Polars();
            newPolars.Init(ref b, index);
            return newPolars;
        }
        #endregion

        #region AircraftDynamics

		/// <summary>
		/// Initialize physics with position and Velocity
		/// </summary>
		/// <param name="StartVelocity_ac">in ac-coordinates</param>
		/// <param name="StartPosition_wd">in wd-coordinates</param>
		/// <param name="StartOrientation_wd">orientation quaternion in wd-corrds</param>
		public void InitializeSimulation(Vector3 StartVelocity_ac, Vector3 StartAngularVelocity_ac, Vector3 StartPosition_wd, Quaternion StartOrientation_wd)
        {
			// Clears the training and failure flags so a restart does not carry over frozen
			// thrust, disabled damping or a previous crash.
			ZeroThrust = false;
			ZeroDamping = false;
			fire = false;
			fubar = false;

			// UpdateSimulation must come first, because InitGear reads the position, velocity and
			// orientation it stores.
			UpdateSimulation(StartVelocity_ac, StartAngularVelocity_ac, StartPosition_wd, StartOrientation_wd);
			InitGear();
        }

        /// <summary>
        /// update central aircraft values
        /// </summary>
        /// <param name="Velocity_ac">velocity in aircraft-coordinates</param>
        /// <param name="AngularVelocity_ac">angle velocity in aircraft-coordinates</param>
        /// <param name="Position_wd">position in world-coordinates</param>
        /// <param name="Orientation_wd">orientation in world-coordinates</param>
        public void UpdateSimulation(Vector3 Velocity_ac, Vector3 AngularVelocity_ac, 
            Vector3 Position_wd, Quaternion Orientation_wd)
        {
            // The conjugate of the body-to-world orientation rotates world vectors into body axes;
            // it is normalized to remove any scale in the incoming quaternion.
            Quaternion q = new Quaternion();
            q = Orientation_wd;
            q.Conjugate();
            q.Normalize();
            
            this.Velocity_ac = Velocity_ac;
			this.AngularVelocity_ac = AngularVelocity_ac;
            this.Position_wd = Position_wd;

            // Uses the inverse rotation, so Position_ac is the world position expressed in body
            // axes.
            Position_ac = Vector3.Transform(this.Position_wd, q);

            PECAircraft.qOrientation_pe2wd = Orientation_wd;
            PECAircraft.qOrientation_wd2pe = q;
            // World velocity is derived from the body velocity and the new orientation, so the two
            // frames describe the same motion before the first step.
            Velocity_wd = Vector3.Transform(this.Velocity_ac, PECAircraft.qOrientation_pe2wd);
            PECAircraft.Velocity_wd = Velocity_wd;
            PECAircraft.Velocity_pe = this.Velocity_ac;
            PECAircraft.Position_wd = this.Position_wd;
            PECAircraft.Position_pe = Position_ac;
            PECAircraft.AngularVelocity_pe = this.AngularVelocity_ac;
        }

        /// <summary>
        /// Places each wheel in the world from its CoG-relative position and records its vertical
        /// body-frame velocity v + ω × r. It also sets the spring and damper constants: 150000 for
        /// the center wheel, 168000 for each main wheel, and 20000 damping for all three.
        /// </summary>
        private void InitGear()
        {
            #region Center Wheel
            Gear.WheelCenter.vWdWheelPos_wd = Position_wd + Vector3.Transform(Gear.WheelCenter.vCGWheelPos_ac, PECAircraft.qOrientation_pe2wd);
            Gear.WheelCenter.vWdWheelPos_ac = Position_ac + Gear.WheelCenter.vCGWheelPos_ac;
            // Only the Y component is written; the other components keep whatever the wheel
            // already held.
            Gear.WheelCenter.vWdWheelVel_ac.Y = Velocity_ac.Y + Vector3.Cross(AngularVelocity_ac, Gear.WheelCenter.vCGWheelPos_ac).Y;
            Gear.WheelCenter.vWdWheelVel_wd = Vector3.Transform(Gear.WheelCenter.vWdWheelVel_ac, PECAircraft.qOrientation_pe2wd);
            // Base length is the vertical distance from the mount down to the wheel; for example,
            // a mount at Y = -0.2 and a wheel at Y = -1.0 give 0.8.
            Gear.WheelCenter.ShockAbsorberBaseLength = Gear.WheelCenter.vCGShockAbsorberWheelUpperPos_ac.Y - Gear.WheelCenter.vCGWheelPos_ac.Y;
            Gear.WheelCenter.SpringConstant = 150000.0f;
            Gear.WheelCenter.DampConstant = 20000.0f;
            #endregion
            #region Left Wheel
            Gear.WheelLeft.vWdWheelPos_wd = Position_wd + Vector3.Transform(Gear.WheelLeft.vCGWheelPos_ac, PECAircraft.qOrientation_pe2wd);
            Gear.WheelLeft.vWdWheelPos_ac = Position_ac + Gear.WheelLeft.vCGWheelPos_ac;
            Gear.WheelLeft.vWdWheelVel_ac.Y = Velocity_ac.Y + Vector3.Cross(AngularVelocity_ac, Gear.WheelLeft.vCGWheelPos_ac).Y;
            Gear.WheelLeft.vWdWheelVel_wd = Vector3.Transform(Gear.WheelLeft.vWdWheelVel_ac, PECAircraft.qOrientation_pe2wd);
            Gear.WheelLeft.ShockAbsorberBaseLength = Gear.WheelLeft.vCGShockAbsorberWheelUpperPos_ac.Y - Gear.WheelLeft.vCGWheelPos_ac.Y;
            Gear.WheelLeft.SpringConstant = 168000.0f;
            Gear.WheelLeft.DampConstant = 20000.0f;
            #endregion
            #region Right Wheel
            Gear.WheelRight.vWdWheelPos_wd = Position_wd + Vector3.Transform(Gear.WheelRight.vCGWheelPos_ac, PECAircraft.qOrientation_pe2wd);
            Gear.WheelRight.vWdWheelPos_ac = Position_ac +  Gear.WheelRight.vCGWheelPos_ac;
            Gear.WheelRight.vWdWheelVel_ac.Y = Velocity_ac.Y + Vector3.Cross(AngularVelocity_ac, Gear.WheelRight.vCGWheelPos_ac).Y;
            Gear.WheelRight.vWdWheelVel_wd = Vector3.Transform(Gear.WheelRight.vWdWheelVel_ac, PECAircraft.qOrientation_pe2wd);
            Gear.WheelRight.ShockAbsorberBaseLength = Gear.WheelRight.vCGShockAbsorberWheelUpperPos_ac.Y - Gear.WheelRight.vCGWheelPos_ac.Y;
            Gear.WheelRight.SpringConstant = 168000.0f;
            Gear.WheelRight.DampConstant = 20000.0f;
            #endregion
        }

		/// <summary>
		/// do a simulation step
		/// </summary>
		public void SimulationStep(float TimeStep, Terrain terrain, float GroundHeightWheelLeft_wd, float GroundHeightWheelRight_wd, float GroundHeightWheelCenter_wd, bool CalcDamage)
        {
			// Advances the clock, applies damage from the previous step's contacts, and then steps
			// the aircraft and any separated parts.
			SimulationTime += TimeStep;

			// Clearing contact and main-wheel damage here, before DoDamage, keeps a retracted gear
			// from being reported as damaged.
			if(bGearUp){
				eGroundContact = 0;
				nGroundContactCount = 0;
				Gear.WheelLeft.FatalDamage = false;
				Gear.WheelLeft.bGroundContact = false;
				Gear.WheelRight.FatalDamage = false;
       	        Gear.WheelRight.bGroundContact = false;
			}

			// The terrain is sampled at one tenth of the world X and Z and its height scaled by
			// 10. For example, a terrain value of 3 gives 30, so bAdHack is true above 80.
			bAdHack = Position_wd.Y > 50f + terrain.GetHeight(Position_wd.X / 10.0f, Position_wd.Z / 10.0f) * 10.0f;
			recHeight = 50f + terrain.GetHeight(Position_wd.X / 10.0f, Position_wd.Z / 10.0f) * 10.0f;

			// Damage uses the contact flags left by the previous step's CheckGroundContact, since
			// this step's collision test has not run yet.
			if(CalcDamage && !bAdHack)
				DoDamage();
            // An empty composition skips the rigid-body step, but separated parts are still
            // advanced.
            if (PECAircraft.PhysicalElements.Count != 0)
            {
                SimulationStepAircraft(TimeStep, terrain, GroundHeightWheelLeft_wd, GroundHeightWheelRight_wd, GroundHeightWheelCenter_wd);
            }
            if (PEStructureElements.Count != 0)
            {
                SimulationStepSeperatedAircraftParts(TimeStep, terrain);
            }
        }

		private void DoDamage()
		{
			// With a fatal contact, only the first matching region in the order fuselage, right
			// wing, left wing, tail is reported. Without one, the fixed bit test below reports the
			// motor section as non-fatal. The wheel checks that follow can overwrite eSEDamage, so
			// it ends up holding the last part reported in this call.
			if(PECAircraft.ContactPoints.FatalDamage){
				if((PECAircraft.ContactPoints.CPLocations & ContactPoints.CPLocFuselage) != 0){
					InternalDamageModel.CalculateDamageStaticObstacle(this, EStructureElements.FuselageMotor, true);
					eSEDamage = EStructureElements.FuselageMotor;
				}
				else if((PECAircraft.ContactPoints.CPLocations & ContactPoints.CPLocRightWing) != 0){
					InternalDamageModel.CalculateDamageStaticObstacle(this, EStructureElements.WingRightFuselageSection, true);
					eSEDamage = EStructureElements.WingRightFuselageSection;
				}
				else if((PECAircraft.ContactPoints.CPLocations & ContactPoints.CPLocLeftWing) != 0){
					InternalDamageModel.CalculateDamageStaticObstacle(this, EStructureElements.WingLeftFuselageSection, true);
					eSEDamage = EStructureElements.WingLeftFuselageSection;
				}
				else if((PECAircraft.ContactPoints.CPLocations & ContactPoints.CPLocTail) != 0){
					InternalDamageModel.CalculateDamageStaticObstacle(this, EStructureElements.FuselageTailEnd, true);
					eSEDamage = EStructureElements.FuselageTailEnd;
				}
			}
			else if((PECAircraft.ContactPoints.CPLocations & 32u) != 0){
				InternalDamageModel.CalculateDamageStaticObstacle(this, EStructureElements.FuselageMotor, false);
				eSEDamage = EStructureElements.FuselageMotor;
			}

			// Reported once per wheel: the Checked flag stops the damage model from receiving the
			// same fatal wheel damage on later steps.
			if(Gear.WheelRight.FatalDamage && !GearRightDamageChecked)
			{
				InternalDamageModel.CalculateDamageStaticObstacle(this, EStructureElements.GearRightWheel, true);
				GearRightDamageChecked = true;
				eSEDamage = EStructureElements.GearRightWheel;
			}
			if(Gear.WheelLeft.FatalDamage && !GearLeftDamageChecked)
			{
				InternalDamageModel.CalculateDamageStaticObstacle(this, EStructureElements.GearLeftWheel, true);
				GearLeftDamageChecked = true;
				eSEDamage = EStructureElements.GearLeftWheel;
			}
		}

        /// <summary>
        /// do simulation step for aircraft
        /// </summary>
        /// <param name="TimeStep">time since last simulation step</param>
        public void SimulationStepAircraft(float TimeStep, Terrain terrain, float GroundHeightWheelLeft_wd, float GroundHeightWheelRight_wd, float GroundHeightWheelCenter_wd)
        {
			// Stages run in this order: control deflections, slipstream, aerodynamics, thrust and
			// gravity, hull ground contact, gear suspension and friction, integration, terrain
			// correction, attitude, and wheel geometry. Each stage reads forces or state left by
			// the one before.
			this.GroundHeightWheelLeft_wd = GroundHeightWheelLeft_wd;
			this.GroundHeightWheelRight_wd = GroundHeightWheelRight_wd;
			this.GroundHeightWheelCenter_wd = GroundHeightWheelCenter_wd;

			SetDeflections();
			SetSlipStreamEffect();

			float RHO_Correction;
			// Density depends on altitude Position_wd.Y. Thrust is scaled by its ratio to standard
			// density, so at half the standard density the thrust is halved.
			RHO_Correction = (float)PHInstance.RHO_dyn.Evaluate(Position_wd.Y);
			// Throttle fraction from the signed thrust ratio; ThrustMax_ac.X must be non-zero for
			// this to be finite.
			FuselageMotor.MillingEffectFactor = (float)Thrust_ac.X / ThrustMax_ac.X;
			PECAircraft.GetForcesMoments(Velocity_ac, AngularVelocity_ac, RHO_Correction);

			// The left aileron wing section supplies the stall warning only while it is not
			// fatally damaged; after that, the last stored warning stays.
			if(WingLeftAileronSection.DamageCoefficient != PhysicalElement.EDamageCoefficient.Fatal)
				_eStallWarning = WingLeftAileronSection.eCurrentStallWarning;

			// Thrust is added in body axes, the total goes to world axes to add gravity, and then
			// it comes back to body axes so both force vectors hold the same total.
			PECAircraft.Force_pe += (RHO_Correction/(float)PhysicsHelper.RHO_std) * Thrust_ac;
			PECAircraft.Force_wd = Vector3.Transform(PECAircraft.Force_pe, PECAircraft.qOrientation_pe2wd);
			PECAircraft.Force_wd += GravityForce_wd;
			PECAircraft.Force_pe = Vector3.Transform(PECAircraft.Force_wd, PECAircraft.qOrientation_wd2pe);

			// ground contact forces
			Vector3 Moment_groundcontact_pe;
			// The contact flags come from the previous step's CheckGroundContact. With fewer than
			// three contact points, the moment of the total force about the contact offset is
			// added at one tenth of its size.
			if(PECAircraft.ContactPoints.GroundContact)
			{
				Moment_groundcontact_pe = new Vector3();
				if(PECAircraft.ContactPoints.GroundContact && PECAircraft.ContactPoints.NumberOfContacts < 3)
				{
					Moment_groundcontact_pe = Vector3.Cross(-PECAircraft.ContactPoints.TVector_pe, PECAircraft.Force_pe);
					Moment_groundcontact_pe.X = Moment_groundcontact_pe.X / 10.0f;
					Moment_groundcontact_pe.Y = Moment_groundcontact_pe.Y / 10.0f;
					Moment_groundcontact_pe.Z = Moment_groundcontact_pe.Z / 10.0f;
					PECAircraft.Moment_pe += Moment_groundcontact_pe;
				}

				// Friction is added to the world force only; the transform after this block copies
				// it into the body-frame force.
				PECAircraft.CalculateFrictionForce(PECAircraft.ContactPoints.ResNormal_wd);

				PECAircraft.Force_wd += PECAircraft.FrictionForce_wd;

				// The friction moment is scaled per axis: one tenth about X, one third about Y,
				// one twentieth about Z.
				Moment_groundcontact_pe = PECAircraft.FrictionMoment_pe;
				Moment_groundcontact_pe.X = Moment_groundcontact_pe.X / 10.0f;
				Moment_groundcontact_pe.Y = Moment_groundcontact_pe.Y / 3.0f;
				Moment_groundcontact_pe.Z = Moment_groundcontact_pe.Z / 20.0f;

				PECAircraft.Moment_pe += Moment_groundcontact_pe;
			}

			PECAircraft.Force_pe = Vector3.Transform(PECAircraft.Force_wd, PECAircraft.qOrientation_wd2pe);

			// calculate Forces and Moments from wheel calculation model
			Vector3 vWLSpringDamperForce_ac;
			Vector3 vWRSpringDamperForce_ac;
			Vector3 vWCSpringDamperForce_ac;
			Vector3 vWLMoment_ac;
			Vector3 vWRMoment_ac;
			Vector3 vWCMoment_ac;
			Vector3 vWheelCenterForce_ac;
			Vector3 vWheelLeftForce_ac;
			Vector3 vWheelRightForce_ac;
			// Wheel forces run only if the previous step left at least one wheel in contact.
			if(nGroundContactCount != 0){
				GetForcesMomentsGearSuspension(out vWLSpringDamperForce_ac, out vWRSpringDamperForce_ac, out vWCSpringDamperForce_ac,
					out vWLMoment_ac, out vWRMoment_ac, out vWCMoment_ac, out vWheelCenterForce_ac, out vWheelRightForce_ac, out vWheelLeftForce_ac, TimeStep);

				Vector3 VelocityWOFrictionEffects_wd;
				Vector3 VelocityWOFrictionEffects_ac;						
				Vector3 vFrictionBase_wd;
				
                // Snapshot of the body force before the spring forces are added; the gear friction
                // model receives this value.
                Vector3 vWheelForce_ac = PECAircraft.Force_pe;
				
                // The spring forces are added in both frames so the body and world totals stay
                // consistent.
                PECAircraft.Force_pe += vWLSpringDamperForce_ac + vWRSpringDamperForce_ac + vWCSpringDamperForce_ac;
				PECAircraft.Force_wd += Vector3.Transform(vWLSpringDamperForce_ac + vWRSpringDamperForce_ac + vWCSpringDamperForce_ac, PECAircraft.qOrientation_pe2wd);
				
                // The three wheel moments are always divided by 3, however many wheels are
                // touching.
                PECAircraft.Moment_pe += (vWLMoment_ac + vWRMoment_ac + vWCMoment_ac) / 3.0f;

				VelocityWOFrictionEffects_wd = Vector3.Zero;
				VelocityWOFrictionEffects_ac = Vector3.Zero;
				vFrictionBase_wd = Vector3.Zero;

				// Predicts the world velocity one step ahead without friction (v + F·dt/m). The
				// gear friction model takes the body-frame copy.
				CalculateVelocityWOFrictionEffects(TimeStep, out VelocityWOFrictionEffects_wd,
					out VelocityWOFrictionEffects_ac);

				// The out parameters overwrite vWheelCenterForce_ac and Moment_groundcontact_pe
				// with the gear friction results; vFrictionBase_wd goes in as zero.
				Gear.GetFrictionForcesMoments(eGroundContact, VelocityWOFrictionEffects_ac, vFrictionBase_wd, vWheelForce_ac, nGroundContactCount, vWheelCenterForce_ac, vWheelRightForce_ac, vWheelLeftForce_ac, PECAircraft.Mass, TimeStep, out vWheelCenterForce_ac, out Moment_groundcontact_pe);
                
                PECAircraft.Force_pe += vWheelCenterForce_ac;
                // The world force is rebuilt from the body force so the translation step sees the
                // friction as well.
                PECAircraft.Force_wd = Vector3.Transform(PECAircraft.Force_pe, PECAircraft.qOrientation_pe2wd);
				PECAircraft.Moment_pe += Moment_groundcontact_pe / 3.0f;
			}
			// Translation runs before rotation. Rotation ends in FinalizeTranslation, which
			// converts the new world velocity into body axes with the updated orientation.
			CalculateTranslation(TimeStep);
			CalculateRotation(TimeStep);

			float ZCorrectionGroundPen;
			Vector3 ZCorrectionComVelo;
			// Tests the new pose against the terrain and subtracts the position and velocity
			// corrections. It then refreshes the body-frame copies and the composition so the next
			// step starts from the corrected state.
			if(PECAircraft.CheckGroundContact(ref terrain, out ZCorrectionGroundPen, out ZCorrectionComVelo)){
				Position_wd -= PECAircraft.ContactPoints.PosCorrect_wd;
				Position_ac = Vector3.Transform(Position_wd, PECAircraft.qOrientation_wd2pe);
				Velocity_wd -= PECAircraft.ContactPoints.VelCorrect_wd;
				Velocity_ac = Vector3.Transform(Velocity_wd, PECAircraft.qOrientation_wd2pe);

				PECAircraft.Velocity_wd = Velocity_wd;
				PECAircraft.Velocity_pe = Velocity_ac;
			}
			CalculateRollPitchYaw();

			// Surface transformation must precede penetration correction, because the correction
			// reads the HeightAboveGround, contact flag and surface normal it sets. FinalizeWheels
			// then uses the corrected shock-absorber vectors.
			if(!bGearUp){
				CalculateSurfaceTransformation(ref terrain);
				CorrectWheelGroundPenetration();
				FinalizeWheels(ref terrain);
			}
			else{
				eGroundContact = 0;
				nGroundContactCount = 0;
				Gear.WheelLeft.FatalDamage = false;
				Gear.WheelLeft.bGroundContact = false;
				Gear.WheelRight.FatalDamage = false;
				Gear.WheelRight.bGroundContact = false;
			}
        }

        /// <summary>
        /// Each detached part gets air density at its own altitude. All parts share the damage
        /// arrays and the index map, which are passed by reference.
        /// </summary>
        public void SimulationStepSeperatedAircraftParts(float TimeStep, Terrain terrain)
        {
            float RHO_Correction = 0;

            foreach (PhysicalElement PE in PEStructureElements)
            {
                RHO_Correction = (float)PHInstance.RHO_dyn.Evaluate(PE.Position_wd.Y);
                PE.GetForcesMoments2(RHO_Correction);
				PE.SimulationStep(TimeStep, terrain, ref DSEPositions_wd, ref DSEOrientations_wd, ref DSEVelocities_wd, ref DSECentersOfGravity_pe, ref MapeSE2Index, smoothingCorrection);
            }
        }

		/// <summary>
		/// Each step a surface moves 20% of the remaining gap toward its command. Example: an
		/// elevator at 0 commanded to 10 reaches 2, then 3.6, then 4.88.
		/// </summary>
		void SetDeflections()
		{
			float delta_angle = 0;
			float proportion = 0.2f;
			// Flap sections take the flap setting directly with no lag; the aileron sections get
			// opposite signs of the aileron command before the lag below is applied.
			WingRightFuselageSection.FlapsDeflection = _FlapsDeflection;
			WingRightFlapSection.FlapsDeflection = _FlapsDeflection;
			WingRightAileronSection.FlapsDeflection = -_AileronsDeflection;
			WingLeftFuselageSection.FlapsDeflection = _FlapsDeflection;
			WingLeftFlapSection.FlapsDeflection = _FlapsDeflection;
			WingLeftAileronSection.FlapsDeflection = _AileronsDeflection;

			if(_FlapsDeflection != 0f && DamageControlSurfaces)
				InternalDamageModel.CheckVfeDamage(this);

			delta_angle = WingRightAileronSection.FlapsDeflection - _AileronsDeflection;
			WingRightAileronSection.FlapsDeflection -= delta_angle * proportion;
			delta_angle = WingLeftAileronSection.FlapsDeflection - _AileronsDeflection;
			WingLeftAileronSection.FlapsDeflection -= delta_angle * proportion;

			if(_AileronsDeflection != 0f && DamageControlSurfaces)
				InternalDamageModel.CheckVaAileronDamage(this);

			// The gap is measured on the right fuselage elevator section only and applied to all
			// four sections, so they stay equal only if they start equal. The rudder below works
			// the same way, using RudderFuselage.
			delta_angle = RightElevatorFuselage.FlapsDeflection - _ElevatorDeflection;
			RightElevatorFuselage.FlapsDeflection -= delta_angle * proportion;
			RightElevatorTip.FlapsDeflection -= delta_angle * proportion;
			LeftElevatorFuselage.FlapsDeflection -= delta_angle * proportion;
			LeftElevatorTip.FlapsDeflection -= delta_angle * proportion;

			if(_ElevatorDeflection != 0f && DamageControlSurfaces)
				InternalDamageModel.CheckVaElevatorDamage(this);

			delta_angle = RudderFuselage.FlapsDeflection - RudderDeflection;
			RudderFuselage.FlapsDeflection -= delta_angle * proportion;
			RudderTip.FlapsDeflection -= delta_angle * proportion;

			if(_RudderDeflection != 0f && DamageControlSurfaces)
				InternalDamageModel.CheckVaRudderDamage(this);

			// Each ticker is divided by 330 to give a warning fraction. VaWarning takes the
			// largest of the aileron, elevator and rudder fractions.
			VfeWarning = (float)InternalDamageModel.VfeDamageTicker / 330f;
			float ailVaTicker = Math.Max((float)InternalDamageModel.VaAileronDamageTicker / 330f, (float)InternalDamageModel.VaElevatorDamageTicker / 330f);
			VaWarning = Math.Max(ailVaTicker, (float)InternalDamageModel.VaRudderDamageTicker / 330f);
		}

		/// <summary>
		/// The slipstream is pushed only into elevator and rudder sections still present in the
		/// composition. The ContainsKey guards keep a removed section from causing a missing-key
		/// exception.
		/// </summary>
		void SetSlipStreamEffect()
		{
			Vector3 SlipStreamVelocities_ac = Vector3.Zero;
			SlipStreamVelocities_ac.X =  CalculateSlipStreamEffect();
			if(PECAircraft.PhysicalElements.ContainsKey((long)EStructureElements.ElevatorLeftFuselageSection))
				PECAircraft.PhysicalElements[(long)EStructureElements.ElevatorLeftFuselageSection].SlipStreamVelocity_pe = SlipStreamVelocities_ac;
			if(PECAircraft.PhysicalElements.ContainsKey((long)EStructureElements.ElevatorLeftTipSection))
				PECAircraft.PhysicalElements[(long)EStructureElements.ElevatorLeftTipSection].SlipStreamVelocity_pe = SlipStreamVelocities_ac;
			if(PECAircraft.PhysicalElements.ContainsKey((long)EStructureElements.ElevatorRightFuselageSection))
				PECAircraft.PhysicalElements[(long)EStructureElements.ElevatorRightFuselageSection].SlipStreamVelocity_pe = SlipStreamVelocities_ac;
			if(PECAircraft.PhysicalElements.ContainsKey((long)EStructureElements.ElevatorRightTipSection))
				PECAircraft.PhysicalElements[(long)EStructureElements.ElevatorRightTipSection].SlipStreamVelocity_pe = SlipStreamVelocities_ac;
			if(PECAircraft.PhysicalElements.ContainsKey((long)EStructureElements.RudderFuselageSection))
				PECAircraft.PhysicalElements[(long)EStructureElements.RudderFuselageSection].SlipStreamVelocity_pe = SlipStreamVelocities_ac;
			if(PECAircraft.PhysicalElements.ContainsKey((long)EStructureElements.RudderTipSection))
				PECAircraft.PhysicalElements[(long)EStructureElements.RudderTipSection].SlipStreamVelocity_pe = SlipStreamVelocities_ac;
		}

		/// <summary>
		/// Check Wheels for ground contact.
		/// If penetration occured then the Length of the shock absorber will be corrected. 
		/// And the status of ground contact of each wheel will be set.
		/// </summary>
		private void CorrectWheelGroundPenetration()
		{
			// The counters are cleared and then rebuilt from the three wheels, center first.
			eGroundContact = 0;
			nGroundContactCount = 0;
			 
			CorrectWheelGroundPenetrationHelper(ref Gear.WheelCenter, Gear3W.GroundContact.WheelCenter);
            CorrectWheelGroundPenetrationHelper(ref Gear.WheelRight, Gear3W.GroundContact.WheelRight);
            CorrectWheelGroundPenetrationHelper(ref Gear.WheelLeft, Gear3W.GroundContact.WheelLeft);
        }
        private void CorrectWheelGroundPenetrationHelper(ref Wheel wheel, Gear3W.GroundContact eWheelPos)
        {
            float cosGamaNormal = 0;
            // A fatally damaged wheel is skipped entirely: its shock absorber is not adjusted and
            // it never counts as touching the ground.
            if (!wheel.FatalDamage)
            {
                // calculate cosine of angle between bodynormal and surfacenormal              
                cosGamaNormal = Vector3.Dot(Vector3.UnitY, wheel.SurfaceNormal_wd);

                // The height above ground is scaled by the cosine between the world up axis and
                // the surface normal, then turned into a vector along that normal.
                float dDistance = wheel.HeightAboveGround * cosGamaNormal;
                // Vector of height above ground within surface coordinate system
                Vector3 vHeightAboveGround_sf = dDistance * wheel.SurfaceNormal_wd;

                // shock absorber end within world coordinate system
                Vector3 vSHUMWheelPos = Vector3.Transform(wheel.vSHUMWheelPos_ac, PECAircraft.qOrientation_pe2wd);
                // A zero-length shock vector is left unnormalized so that Normalize never divides
                // by zero.
                if (vSHUMWheelPos.LengthSquared() != 0)
                    vSHUMWheelPos.Normalize();

                // correct length of shock absorber
                // dot product between the normalized shock absorber vector and the height above ground
                float dSHUMPos = Vector3.Dot(vSHUMWheelPos, vHeightAboveGround_sf);

                // The projection of the ground gap onto the shock direction lengthens or shortens
                // the absorber along body Y.
                wheel.vSHUMWheelPos_ac.Y += dSHUMPos;

				// The absorber Y stays negative (wheel below the mount) and its length is clamped
				// to [base - 0.3, base]. With base 0.8, a length of 0.9 becomes -0.8 and a length
				// of 0.4 becomes -0.5.
				float ShockAbsorberLen = Math.Abs(wheel.vSHUMWheelPos_ac.Y);

                // limit shock absorber max length
                if (ShockAbsorberLen > wheel.ShockAbsorberBaseLength)
                {
                    wheel.vSHUMWheelPos_ac.Y = -wheel.ShockAbsorberBaseLength;
                }
                // limit shock absorber min length
                else if (ShockAbsorberLen < (wheel.ShockAbsorberBaseLength - 0.3f)) 
                {
                    wheel.vSHUMWheelPos_ac.Y = -(wheel.ShockAbsorberBaseLength - 0.3f);
                }                

                // Contact counts only when CalculateSurfaceTransformation flagged this wheel
                // earlier in the same step.
                if (wheel.bGroundContact)
                {
                    eGroundContact += (int)eWheelPos;
                    nGroundContactCount++;
                }                
            }
        }

        /// <summary>
        /// calculate matrix to transform surface-coordinates into pe-coordinates
        /// </summary>
        /// <param name="terrain">terrain</param>

        private void CalculateSurfaceTransformation(ref Terrain terrain)
        {
            // left
            CalculateSurfaceTransformationHelper(ref terrain, ref Gear.WheelLeft, Gear.GearData.RadiusWheelLeft, GroundHeightWheelLeft_wd);
            // right
            CalculateSurfaceTransformationHelper(ref terrain, ref Gear.WheelRight, Gear.GearData.RadiusWheelRight, GroundHeightWheelRight_wd);
            // center
            CalculateSurfaceTransformationHelper(ref terrain, ref Gear.WheelCenter, Gear.GearData.RadiusWheelCenter, GroundHeightWheelCenter_wd);
        }
        /// <summary>
        /// Finds the wheel's current world position, its height above the terrain and the rotation
        /// between the terrain surface and the world and body frames.
        /// </summary>
        private void CalculateSurfaceTransformationHelper(ref Terrain terrain, ref Wheel wheel, float RadiusWheel, float GroundHeightWheel)
        {
            // Calculation of position of main gear shock absorber end point (center of wheel)
            wheel.vCGWheelDynamicPos_ac = wheel.vCGShockAbsorberWheelUpperPos_ac + wheel.vSHUMWheelPos_ac;
            // transform wheel position to world coordinates
            wheel.vWdWheelPos_wd = Position_wd + Vector3.Transform(wheel.vCGWheelDynamicPos_ac, PECAircraft.qOrientation_pe2wd);

            // Height is the wheel centre minus the radius and the ground height, rounded to
            // centimetres. Contact means 0.01 or less. For example, a centre at 1.32 with radius
            // 0.3 over ground at 1.0 gives 0.02, which is no contact.
            wheel.HeightAboveGround = wheel.vWdWheelPos_wd.Y - RadiusWheel - GroundHeightWheel;
            wheel.HeightAboveGround = (float)Math.Round(wheel.HeightAboveGround, 2);

            wheel.bGroundContact = wheel.HeightAboveGround <= 0.01f ? true : false;
            // The normal is sampled at one tenth of the world coordinates, the same scaling used
            // for the terrain height.
            wheel.SurfaceNormal_wd = terrain.GetNormal(wheel.vWdWheelPos_wd.X / 10.0f, wheel.vWdWheelPos_wd.Z / 10.0f);

            // calculate vector for transformation from surface to wd-coordinates
            Vector3 a = Vector3.Cross(wheel.SurfaceNormal_wd, Vector3.UnitY);
            // On flat ground the cross product is zero and the dot product is 1, so the branch
            // below uses identity and sf2pe equals wd2pe. The Clamp keeps rounding errors from
            // pushing Acos outside [-1, 1].
            float angle = Vector3.Dot(wheel.SurfaceNormal_wd, Vector3.UnitY);

            // set identity matrix if surface-systems rotation angle or rotation vector is zero
            if (a.Length() == 0 || angle == 1.0f)
            {
                wheel.qOrientation_sf2wd = Quaternion.Identity;
                wheel.qOrientation_wd2sf = Quaternion.Identity;

                wheel.qOrientation_sf2pe = PECAircraft.qOrientation_wd2pe;
                wheel.qOrientation_pe2sf = Quaternion.Conjugate(wheel.qOrientation_sf2pe);
            }
            else
            {
                // transformation matrix from surface to wd-coordinates
                wheel.qOrientation_sf2wd = Quaternion.CreateFromAxisAngle(Vector3.Normalize(a), (float)Math.Acos(MathHelper.Clamp(angle, -1f, 1f)));
                wheel.qOrientation_wd2sf = Quaternion.Conjugate(wheel.qOrientation_sf2wd);
                
                // The composed rotation is normalized before its conjugate is taken, so the
                // inverse stays a pure rotation.
                wheel.qOrientation_sf2pe = wheel.qOrientation_sf2wd * PECAircraft.qOrientation_wd2pe;
                wheel.qOrientation_sf2pe = Quaternion.Normalize(wheel.qOrientation_sf2pe);
                wheel.qOrientation_pe2sf = Quaternion.Conjugate(wheel.qOrientation_sf2pe);
            }
        }
		/// <summary>
		/// Computes spring-damper forces only for wheels whose bit is set in eGroundContact. Each
		/// force is then projected onto that wheel's terrain normal, and the moments are rebuilt
		/// from the projected forces before AntiVibration can replace the forces.
		/// </summary>
		private void GetForcesMomentsGearSuspension(out Vector3 vWLSpringDamperForce_ac, out Vector3 vWRSpringDamperForce_ac, out Vector3 vWCSpringDamperForce_ac, out Vector3 vWLMoment_ac, out Vector3 vWRMoment_ac, out Vector3 vWCMoment_ac, out Vector3 vWheelCenterForce_ac, out Vector3 vWheelRightForce_ac, out Vector3 vWheelLeftForce_ac, float TimeStep)
		{
			// ground friction force wd 
			vWCSpringDamperForce_ac = Vector3.Zero;
			vWLSpringDamperForce_ac = Vector3.Zero;
			vWRSpringDamperForce_ac = Vector3.Zero;
			vWLMoment_ac = Vector3.Zero;
			vWRMoment_ac = Vector3.Zero;
			vWCMoment_ac = Vector3.Zero;
			vWheelCenterForce_ac = Vector3.Zero;
			vWheelRightForce_ac = Vector3.Zero;
			vWheelLeftForce_ac = Vector3.Zero;

			Vector3 vAVelocityWheelCenterPos_ac = Vector3.Zero;
			Vector3 vAVelocityWheelLeftPos_ac = Vector3.Zero;
			Vector3 vAVelocityWheelRightPos_ac = Vector3.Zero;
			Vector3 vAVelocityWheelCenterPos_wd;
			Vector3 vShockAbsorberPos_wd;

			if ((eGroundContact & (int)Gear3W.GroundContact.WheelCenter) == (int)Gear3W.GroundContact.WheelCenter)
			{
				vAVelocityWheelCenterPos_wd = Vector3.Transform(AngularVelocity_ac, PECAircraft.qOrientation_pe2wd);
				vShockAbsorberPos_wd = Vector3.Transform(Gear.WheelCenter.vCGShockAbsorberWheelUpperPos_ac, PECAircraft.qOrientation_pe2wd);
				// The relative vertical speed is the world vertical velocity of the shock mount (v
				// + ω × r) minus the wheel's stored vertical world velocity. dLen is the shock
				// length minus its base length, so compression is negative. Both are rounded to
				// centimetre precision.
				Gear.WheelCenter.dVel_ac = (Velocity_wd + Vector3.Cross(vAVelocityWheelCenterPos_wd, vShockAbsorberPos_wd)).Y - Gear.WheelCenter.vWdWheelVel_wd.Y;
				Gear.WheelCenter.dLen_ac = Gear.WheelCenter.vSHUMWheelPos_ac.Length() - Gear.WheelCenter.ShockAbsorberBaseLength;
				Gear.WheelCenter.dVel_ac = (float)Math.Round(Gear.WheelCenter.dVel_ac, 2);
				Gear.WheelCenter.dLen_ac = (float)Math.Round(Gear.WheelCenter.dLen_ac, 2);

				Gear.WheelCenter.GetForcesMoment(PECAircraft.qOrientation_wd2pe, out vWCSpringDamperForce_ac, out vWCMoment_ac, out vWheelCenterForce_ac, TimeStep);
			}
			if ((eGroundContact & (int)Gear3W.GroundContact.WheelRight) == (int)Gear3W.GroundContact.WheelRight)
			{
				vAVelocityWheelRightPos_ac = Vector3.Transform(AngularVelocity_ac, PECAircraft.qOrientation_pe2wd);
				vShockAbsorberPos_wd = Vector3.Transform(Gear.WheelRight.vCGShockAbsorberWheelUpperPos_ac, PECAircraft.qOrientation_pe2wd);
				Gear.WheelRight.dVel_ac = (Velocity_wd + Vector3.Cross(vAVelocityWheelRightPos_ac, vShockAbsorberPos_wd)).Y - Gear.WheelRight.vWdWheelVel_wd.Y;
				//Damage
				if (Gear.WheelRight.dVel_ac <= -6.0 + 2*InternalDamageModel.Rand.NextDouble())
				{
					Gear.WheelRight.FatalDamage = true;
					//dVelLeft_ac/Right_ac be all negative after landing,
					//sometimes the plane broke when these damage borders are being triggered very sudden or too close
					//after a normal landing, because of momentary high negative values
				}
				Gear.WheelRight.dLen_ac = Gear.WheelRight.vSHUMWheelPos_ac.Length() - Gear.WheelRight.ShockAbsorberBaseLength;
				Gear.WheelRight.dVel_ac = (float)Math.Round(Gear.WheelRight.dVel_ac, 2);
				Gear.WheelRight.dLen_ac = (float)Math.Round(Gear.WheelRight.dLen_ac, 2);

				Gear.WheelRight.GetForcesMoment(PECAircraft.qOrientation_wd2pe, out vWRSpringDamperForce_ac, out vWRMoment_ac, out vWheelRightForce_ac, TimeStep);

			}
			if ((eGroundContact & (int)Gear3W.GroundContact.WheelLeft) == (int)Gear3W.GroundContact.WheelLeft)
			{
				vAVelocityWheelLeftPos_ac = Vector3.Transform(AngularVelocity_ac, PECAircraft.qOrientation_pe2wd);
				vShockAbsorberPos_wd = Vector3.Transform(Gear.WheelLeft.vCGShockAbsorberWheelUpperPos_ac, PECAircraft.qOrientation_pe2wd);
				Gear.WheelLeft.dVel_ac = (Velocity_wd + Vector3.Cross(vAVelocityWheelLeftPos_ac, vShockAbsorberPos_wd)).Y - Gear.WheelLeft.vWdWheelVel_wd.Y;
				//Damage
				if (Gear.WheelLeft.dVel_ac <= -6.0 + 2 * InternalDamageModel.Rand.NextDouble())
				{
					Gear.WheelLeft.FatalDamage = true;
				}
				Gear.WheelLeft.dLen_ac = Gear.WheelLeft.vSHUMWheelPos_ac.Length() - Gear.WheelLeft.ShockAbsorberBaseLength;
				Gear.WheelLeft.dVel_ac = (float)Math.Round(Gear.WheelLeft.dVel_ac, 2);
				Gear.WheelLeft.dLen_ac = (float)Math.Round(Gear.WheelLeft.dLen_ac, 2);

				Gear.WheelLeft.GetForcesMoment(PECAircraft.qOrientation_wd2pe, out vWLSpringDamperForce_ac, out vWLMoment_ac, out vWheelLeftForce_ac, TimeStep);
			}

			// Projecting each spring force onto its wheel's surface normal keeps only the part
			// pushing straight off the ground.
			Vector3 vSurfaceNormalGearCenter_pe = Vector3.Transform(Gear.WheelCenter.SurfaceNormal_wd, PECAircraft.qOrientation_wd2pe);
			vWCSpringDamperForce_ac = Vector3.Dot(vWCSpringDamperForce_ac, vSurfaceNormalGearCenter_pe) * vSurfaceNormalGearCenter_pe;

			Vector3 vSurfaceNormalGearRight_pe = Vector3.Transform(Gear.WheelRight.SurfaceNormal_wd, PECAircraft.qOrientation_wd2pe); ;
			vWRSpringDamperForce_ac = Vector3.Dot(vWRSpringDamperForce_ac, vSurfaceNormalGearRight_pe) * vSurfaceNormalGearRight_pe;

			Vector3 vSurfaceNormalGearLeft_pe = Vector3.Transform(Gear.WheelLeft.SurfaceNormal_wd, PECAircraft.qOrientation_wd2pe);
			vWLSpringDamperForce_ac = Vector3.Dot(vWLSpringDamperForce_ac, vSurfaceNormalGearLeft_pe) * vSurfaceNormalGearLeft_pe;


			// The moments from GetForcesMoment are replaced by r × F, using the current wheel
			// position and the projected force.
			vWCMoment_ac = Vector3.Cross(Gear.WheelCenter.vCGWheelDynamicPos_ac, vWCSpringDamperForce_ac);
			vWLMoment_ac = Vector3.Cross(Gear.WheelLeft.vCGWheelDynamicPos_ac, vWLSpringDamperForce_ac);
			vWRMoment_ac = Vector3.Cross(Gear.WheelRight.vCGWheelDynamicPos_ac, vWRSpringDamperForce_ac);

			//count of wheel on ground
			AntiVibration(ref vWCSpringDamperForce_ac, ref vWLSpringDamperForce_ac, ref vWRSpringDamperForce_ac);
		}
		/// <summary>
		/// Explicit-Euler prediction v + F·dt/m using the current world force, expressed in both
		/// frames.
		/// </summary>
		private void CalculateVelocityWOFrictionEffects(float TimeStep, out Vector3 VelocityWOFrictionEffects_wd,
            out Vector3 VelocityWOFrictionEffects_ac)
        {
            VelocityWOFrictionEffects_wd = Velocity_wd;
			VelocityWOFrictionEffects_wd = VelocityWOFrictionEffects_wd + Vector3.Multiply(PECAircraft.Force_wd, (float)TimeStep / PECAircraft.Mass);
			VelocityWOFrictionEffects_ac = Vector3.Transform(VelocityWOFrictionEffects_wd, PECAircraft.qOrientation_wd2pe);
        }

		/// <summary>
		/// Calculate position and velocity
		/// </summary>
		/// <param name="TimeStep"></param>
		private void CalculateTranslation(float TimeStep)
		{
			// Explicit Euler on world velocity. Speeds below 0.001 snap to zero so an aircraft at
			// rest does not creep.
			PECAircraft.Velocity_wd = PECAircraft.Velocity_wd + Vector3.Multiply(PECAircraft.Force_wd, (float)TimeStep / PECAircraft.Mass);

			if (PECAircraft.Velocity_wd.Length() < 0.001f)
				PECAircraft.Velocity_wd = Vector3.Zero;

			Position_wd = Position_wd + Vector3.Multiply(PECAircraft.Velocity_wd, (float)TimeStep);


			// Keeps the aircraft inside the airdrome bounds on X and Z; altitude is not limited
			// here.
			if(Position_wd.X <= MinX)
				Position_wd.X = MinX;
			if(Position_wd.X >= MaxX)
				Position_wd.X = MaxX;
			if(Position_wd.Z <= MinZ)
				Position_wd.Z = MinZ;
			if(Position_wd.Z >= MaxZ)
				Position_wd.Z = MaxZ;

			// Position is passed through PhysicsHelper.Round with 3 digits before being copied to
			// the composition and its velocity mirrored back.
			Position_wd = PhysicsHelper.Round(Position_wd, 3);
			PECAircraft.Position_wd = Position_wd;
			Velocity_wd = PECAircraft.Velocity_wd;
		}

		/// <summary>
		/// Calculates rotation
		/// </summary>
		/// <param name="TimeStep"></param>
		private void CalculateRotation(float TimeStep)
		{
			// Euler's rotation equation: the angular momentum I·ω gives the gyroscopic term ω ×
			// Iω, which is subtracted from the applied moment along with per-axis damping. The
			// inverse inertia then gives the angular acceleration.
			Vector3 tmpMoment24_pe = Vector3.Zero;
			tmpMoment24_pe = Vector3.Transform(AngularVelocity_ac, PECAircraft.Inertia);

			Vector3 gyroTerm = Vector3.Zero;
			gyroTerm = Vector3.Cross(AngularVelocity_ac, tmpMoment24_pe);
			
			Vector3 momentSum = Vector3.Zero;
			momentSum = PECAircraft.Moment_pe - gyroTerm;

			Vector3 DampFactors = Vector3.Zero;
			CalaculateDampFactor();

			// The damping pairs are roll with X, yaw with Y and pitch with Z, each proportional to
			// its own rate.
			DampFactors.X = RollDampingValue * AngularVelocity_ac.X;
			DampFactors.Y = YawDampingValue * AngularVelocity_ac.Y;
			DampFactors.Z = PitchDampingValue * AngularVelocity_ac.Z;

			momentSum -= DampFactors;

			Vector3 temp = Vector3.Zero;
			temp = Vector3.Transform(momentSum, PECAircraft.InverseInertia);

			AngularVelocity_ac += Vector3.Multiply(temp, (float)TimeStep);

			// Rates below 0.005 in total snap to zero so small residual spins die out.
			if(AngularVelocity_ac.Length() < 0.005f)
				AngularVelocity_ac = Vector3.Zero;

			Quaternion NewOrientationAngleChange = new Quaternion(AngularVelocity_ac, 1);
			// The orientation is advanced by q + q·Δ·(dt/2) and renormalized; the world-to-body
			// quaternion is recomputed as its conjugate so both directions stay matched.
			PECAircraft.qOrientation_pe2wd += Quaternion.Multiply(Quaternion.Multiply(PECAircraft.qOrientation_pe2wd
																	, NewOrientationAngleChange)
																, (float)(0.5f * TimeStep));
			PECAircraft.qOrientation_pe2wd = Quaternion.Normalize(PECAircraft.qOrientation_pe2wd);

			PECAircraft.qOrientation_wd2pe = Quaternion.Conjugate(PECAircraft.qOrientation_pe2wd);
			PECAircraft.qOrientation_wd2pe = Quaternion.Normalize(PECAircraft.qOrientation_wd2pe);

			PECAircraft.AngularVelocity_pe = AngularVelocity_ac;

			// Runs last so velocity and position are converted to body axes with the orientation
			// just computed.
			FinalizeTranslation();
		}

		/// <summary>
		/// final rotation and translation calculation
		/// </summary>
		private void FinalizeTranslation()
		{
			PECAircraft.Velocity_pe = Vector3.Transform(PECAircraft.Velocity_wd, PECAircraft.qOrientation_wd2pe);

			// Limits forward speed to 300 along body -X while keeping the other components; for
			// example, -320 becomes -300, and the world velocity is recomputed to match.
			if(PECAircraft.Velocity_pe.X < -300f)
			{
				Vector3 a = PECAircraft.Velocity_pe;
				a.X = -300f;
				PECAircraft.Velocity_pe = a;
				PECAircraft.Velocity_wd = Vector3.Transform(PECAircraft.Velocity_pe, PECAircraft.qOrientation_pe2wd);
			}
			Position_ac = Vector3.Transform(Position_wd, PECAircraft.qOrientation_wd2pe);
			Position_ac = PhysicsHelper.Round(Position_ac, 3);

			PECAircraft.Position_pe = Position_ac;
			Velocity_ac = PECAircraft.Velocity_pe;

		}

		/// <summary>
		/// calculate damping factors for aero elements
		/// </summary>
		private void	CalaculateDampFactor()
		{
			// Speed is capped at 200, and pow2 = 1 - (1 - s/200)². At s = 100, pow2 = 0.75, giving
			// yaw 10000 + 150000 = 160000 and pitch 20000 + 375000 = 395000. At rest only the base
			// values remain, and (int) truncates the speed term.
			if(!ZeroDamping)
			{
				float currentSpeed = (float)Math.Abs(Velocity_ac.X);
				if(currentSpeed > 200.0f)
				{
					currentSpeed = 200.0f;
				}
				double pow2 = 1 - (Math.Pow((1 - Math.Abs(currentSpeed / 200)), 2.0));
				RollDampingValue = 5000;
				YawDampingValue = YawDampingBaseValue + (int)(200000 * pow2);
				PitchDampingValue = PitchDampingBaseValue + (int)(500000 * pow2);
			}
			else
			{
				// With ZeroDamping set, roll and yaw damping become zero; PitchDampingValue is not
				// written in this branch.
				RollDampingValue = 0;
				YawDampingValue = 0;
			}
		}

		/// <summary>
		/// Calculates Roll, Pitch, Yaw
		/// </summary>
		private void CalculateRollPitchYaw()
		{
			//Roll,Pitch,Yaw
			Matrix AttitudeIndicatorValues = Matrix.CreateFromQuaternion(PECAircraft.qOrientation_pe2wd);

			// Attitude angles in degrees, read from elements of the rotation matrix of the
			// body-to-world quaternion: pitch from the asine of M12, yaw and roll from atan2 of
			// element pairs.
			Pitch = MathHelper.ToDegrees((float)Math.Asin(AttitudeIndicatorValues.M12));
			Yaw = MathHelper.ToDegrees((float)Math.Atan2(-AttitudeIndicatorValues.M13, AttitudeIndicatorValues.M11));
			Roll = MathHelper.ToDegrees((float)Math.Atan2(-AttitudeIndicatorValues.M32, AttitudeIndicatorValues.M22));
		}


        /// <summary>
        /// Same attitude formulas applied to any given quaternion; the results go to the out
        /// parameters instead of the Roll, Pitch and Yaw properties.
        /// </summary>
        private void CalculateRollPitchYaw(Quaternion q, out float roll, out float pitch, out float yaw)
        {
            //Roll,Pitch,Yaw
            Matrix AttitudeIndicatorValues = Matrix.CreateFromQuaternion(q);

            pitch = MathHelper.ToDegrees((float)Math.Asin(AttitudeIndicatorValues.M12));
            yaw = MathHelper.ToDegrees((float)Math.Atan2(-AttitudeIndicatorValues.M13, AttitudeIndicatorValues.M11));
            roll = MathHelper.ToDegrees((float)Math.Atan2(-AttitudeIndicatorValues.M32, AttitudeIndicatorValues.M22));      
        }

		/// <summary>
		/// calculates and writes final values of position of wheels and shock absorber
		/// </summary>
		/// <param name="terrain">terrain</param>
		void FinalizeWheels(ref Terrain terrain)
		{
			// Recomputes each wheel's body and world position and its shock compression after
			// penetration correction, using the final position and orientation of the step.
			Gear.WheelCenter.vCGWheelDynamicPos_ac = Gear.WheelCenter.vCGShockAbsorberWheelUpperPos_ac + Gear.WheelCenter.vSHUMWheelPos_ac;
			Gear.WheelCenter.vWdWheelPos_wd = Position_wd + Vector3.Transform(Gear.WheelCenter.vCGWheelDynamicPos_ac, PECAircraft.qOrientation_pe2wd);
			Gear.WheelCenter.dLen_ac = Gear.WheelCenter.vSHUMWheelPos_ac.Length() - Gear.WheelCenter.ShockAbsorberBaseLength;

			Gear.WheelRight.vCGWheelDynamicPos_ac = Gear.WheelRight.vCGShockAbsorberWheelUpperPos_ac + Gear.WheelRight.vSHUMWheelPos_ac;
			Gear.WheelRight.vWdWheelPos_wd = Position_wd + Vector3.Transform(Gear.WheelRight.vCGWheelDynamicPos_ac, PECAircraft.qOrientation_pe2wd);
			Gear.WheelRight.dLen_ac = Gear.WheelRight.vSHUMWheelPos_ac.Length() - Gear.WheelRight.ShockAbsorberBaseLength;

			Gear.WheelLeft.vCGWheelDynamicPos_ac = Gear.WheelLeft.vCGShockAbsorberWheelUpperPos_ac + Gear.WheelLeft.vSHUMWheelPos_ac;
			Gear.WheelLeft.vWdWheelPos_wd = Position_wd + Vector3.Transform(Gear.WheelLeft.vCGWheelDynamicPos_ac, PECAircraft.qOrientation_pe2wd);
			Gear.WheelLeft.dLen_ac = Gear.WheelLeft.vSHUMWheelPos_ac.Length() - Gear.WheelLeft.ShockAbsorberBaseLength;
		}

		/// <summary>
		/// Runs only with all three wheels down and longitudinal speed below 0.01. For 30 ticks it
		/// sums the spring forces while letting them pass unchanged. On tick 30 it replaces them
		/// with a fixed share of the weight. After that it holds those forces and zeroes the
		/// velocities.
		/// </summary>
		private void AntiVibration(ref Vector3 vWFAircraftForce_ac, ref Vector3 vWLAircraftForce_ac, ref Vector3 vWRAircraftForce_ac)
		{
			// check for all wheels on ground
			int allwheels = 3;
			bool Condition1 = allwheels == nGroundContactCount;
			// check aircraft speed near zero
			bool Condition2 = Math.Abs(Velocity_ac.X) < 0.01f;
			// amount ticks for averaging and smooth ground simulation
			int iAmountAverageTicks = 30;
			// check if prerequisites for ground handling are valid
			if (Condition2 && Condition1)
			{
				// if less than 30 ticks aircraft is on ground then sum spring reactive forces
				if (nVibCounter < iAmountAverageTicks)
				{
					ForceWF = ForceWF + vWFAircraftForce_ac;
					ForceWL = ForceWL + vWLAircraftForce_ac;
					ForceWR = ForceWR + vWRAircraftForce_ac;
					nVibCounter++;
				}
				// if only 30 ticks is summarized and averaging has not been done
				else if (nVibCounter == iAmountAverageTicks)
				{
					nVibCounter++;
					// spring sum transformation in gear specific surface-coordinates
					ForceWF = Vector3.Transform(ForceWF, Gear.WheelCenter.qOrientation_pe2sf);
					ForceWL = Vector3.Transform(ForceWL, Gear.WheelLeft.qOrientation_pe2sf);
					ForceWR = Vector3.Transform(ForceWR, Gear.WheelRight.qOrientation_pe2sf);

					#region Calculate gravitation force in surface coordinates
					// calculate gravitation force in wd_coordinates
					Vector3 Gw = -PECAircraft.Mass * PhysicsHelper.g * Vector3.UnitY;

					Vector3 GCtr = Vector3.Transform(Gw, Gear.WheelCenter.qOrientation_wd2sf);
					Vector3 GLf = Vector3.Transform(Gw, Gear.WheelLeft.qOrientation_wd2sf);
					Vector3 GRg = Vector3.Transform(Gw, Gear.WheelRight.qOrientation_wd2sf);
					#endregion
                    
					// Only the vertical components are averaged over the 30 ticks; the horizontal
					// components are zeroed a few lines below anyway.
					ForceWF.Y = ForceWF.Y / (float)iAmountAverageTicks;
					ForceWL.Y = ForceWL.Y / (float)iAmountAverageTicks;
					ForceWR.Y = ForceWR.Y / (float)iAmountAverageTicks;
					float ForceSum = ForceWF.Y + ForceWL.Y + ForceWR.Y;

					// calculate elastic ratio scaled for each spring
					float deltaForceWF = ((GCtr.Y + ForceSum) * ForceWF.Y) / ForceSum;
					float deltaForceWL = ((GLf.Y + ForceSum) * ForceWL.Y) / ForceSum;
					float deltaForceWR = ((GRg.Y + ForceSum) * ForceWR.Y) / ForceSum;
                                                            
					// add gravitation ratio for each wheel
					ForceWF.Y -= deltaForceWF;
					ForceWL.Y -= deltaForceWL;
					ForceWR.Y -= deltaForceWR;

					ForceWF.X = 0.0f; ForceWF.Z = 0.0f;
					ForceWL.X = 0.0f; ForceWL.Z = 0.0f;
					ForceWR.X = 0.0f; ForceWR.Z = 0.0f;

					// transform vector from surface- into pe-coordinate-system
					ForceWF = Vector3.Transform(ForceWF, Gear.WheelCenter.qOrientation_sf2pe);
					ForceWL = Vector3.Transform(ForceWL, Gear.WheelLeft.qOrientation_sf2pe);
					ForceWR = Vector3.Transform(ForceWR, Gear.WheelRight.qOrientation_sf2pe);

					// spring forces for output decreased with average factor
					vWFAircraftForce_ac = ForceWF;
					vWLAircraftForce_ac = ForceWL;
					vWRAircraftForce_ac = ForceWR;
				}
				// if averaging has been done and spring-forces returned - turn simulation on
				// oscillation removed after vertical speed has been set to zero
				else if (nVibCounter > iAmountAverageTicks)
				{
					// In the locked phase the stored velocities and the angular velocity are
					// zeroed and the frozen forces are returned every tick.
					Velocity_ac = Vector3.Zero;
					Velocity_wd = Vector3.Zero;

					// AntiVibration force output
					vWFAircraftForce_ac = ForceWF;
					vWLAircraftForce_ac = ForceWL;
					vWRAircraftForce_ac = ForceWR;
                                      
					AngularVelocity_ac = Vector3.Zero;

				}
			}
			else
			{
				// reinit if all wheels are not on the ground
				nVibCounter = 0;
				// Any wheel lifting off or any motion restarts the 30-tick averaging from zero.
				ForceWF = Vector3.Zero;
				ForceWL = Vector3.Zero;
				ForceWR = Vector3.Zero;
			}
		}

		/// <summary>
		/// Check the shock absorber of a wheel for overlenthness or oversormosity
		/// </summary>
		/// <param name="vSHUMWheelPos_ac">shock absorber end point</param>
		/// <param name="BaseLen">length of shock absorber in neutral position</param>
		/// <param name="dMaxLen">max length of shock absorber in one direction</param>
		/// <returns>true if the shock absorber was overextended else false</returns>
		bool LimitShockAbsorberLength(ref Vector3 vSHUMWheelPos_ac, float BaseLen, float dMaxLen)
		{
			// maximum length limit
			if (vSHUMWheelPos_ac.Length() > BaseLen + dMaxLen)
			{
				vSHUMWheelPos_ac = Vector3.Normalize(vSHUMWheelPos_ac) * (BaseLen + dMaxLen);
				return false;
			}
			// minimum length limit
			else if (vSHUMWheelPos_ac.Length() < BaseLen - dMaxLen)
			{
				vSHUMWheelPos_ac = Vector3.Normalize(vSHUMWheelPos_ac) * (BaseLen - dMaxLen);
				return true;
			}
			else return false;
		}

		float CalculateSlipStreamEffect()
		{
			float streamEffect = -50f;
			float curRelFact = Thrust_ac.X / ThrustMax_ac.X;
			float outActive = curRelFact * streamEffect;
			// (a + b - |a - b|) / 2 is min(a, b), so the result is the more negative, that is
			// faster forward, of the thrust-driven stream (throttle × -50) and the body X
			// velocity. Example at half throttle: -25 against -40 gives -40, and against -10 gives
			// -25.
			return (outActive + Velocity_ac.X - Math.Abs(outActive - Velocity_ac.X))/2;
		}

		#endregion
	}
}
