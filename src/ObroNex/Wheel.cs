/*
 * Models one landing-gear wheel: geometry loaded from Gear3WData, a spring-damper shock absorber,
 * and ground friction worked out in a surface frame. Paired quaternion properties keep each
 * rotation and its inverse consistent, so callers can set either direction. Before each step the
 * caller supplies the compression dLen_ac, its rate dVel_ac and qOrientation_pe2sf.
 * GetForcesMoment turns the clamped compression into a force on the aircraft and a force on the
 * wheel. CalculateFrictionForceMoment fills the three friction vectors that Gear3W sums.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace ObroNex
{
	public class Wheel
	{
        public enum WheelPos { Left = 0, Right = 1, Center = 2 };

        #region Attributes		
        public Wheel.WheelPos eWheelPos;
        public float RadiusWheel;					// [m]
		public float WheelMass;						// [kg]
		public float WheelWidth;					// [m]
		public float ShockAbsorberBaseLength;		// [m]
		public Vector3 vLocalInertia;				// [kg*Nm]
		public Vector3 vCGWheelDynamicPos_ac;		// [m] aircraft coordinate system
		public Vector3 vSHUMWheelPos_ac;            // [m] aircraft coordinate system (SHUM = Shock Absorber with Moving upper part)
		public Vector3 vSHUMWheelVel_ac;            // [m/s] aircraft coordinate system (SHUM = Shock Absorber with Moving upper part)
		private Vector3 _vCGWheelPos_ac;
		public Vector3 vDCWheelPos_ac;				// [m] initial (design) coordinate system
		public Vector3 vDCShockAbsorberWheelUpperPos_ac;	// [m] initial (design) coordinate system
        public Vector3 vCGShockAbsorberWheelUpperPos_ac;	// [m] aircraft coordinate system
        public Vector3 vWdWheelPos_wd;				// [m] Wheel's position as coordinates in airport/world coordinate system
		public Vector3 vWdWheelPos_ac;				// [m] Wheel's position as coordinates in aircraft coordinate system
		public Vector3 vWdWheelVel_wd;
		public Vector3 vWdWheelVel_ac;				// velocity of contact point on elevation [m/s]
		public float DampConstant;
		public float SpringConstant;
		private int _nBrake = 0;						// [%][0-100]
		private Quaternion _qOrientation_wl2pe;		// Quaternion from wheel local (wl) to plane (pe)
		private Quaternion _qOrientation_pe2wl;		// Quaternion from plane (pe) to wheel local (wl)
		private Quaternion _qOrientation_wl2sf;		// Quaternion from wheel local (wl) to slope (sf)
		private Quaternion _qOrientation_sf2wl;		// Quaternion from slope (sf) to wheel local (wl)

		/// <summary>
		/// Setting the position also recomputes the lower shock absorber position relative to
		/// vCGShockAbsorberWheelUpperPos_ac, so that upper position has to be set first. It also
		/// resets vCGWheelDynamicPos_ac to the new position.
		/// </summary>
		public Vector3 vCGWheelPos_ac
		{
			get { return _vCGWheelPos_ac; }
			set
			{
				_vCGWheelPos_ac = value;
				vSHUMWheelPos_ac = vCGWheelPos_ac - vCGShockAbsorberWheelUpperPos_ac;	// Calculating the position of the lower part of Shock Absorber. [m]
				vCGWheelDynamicPos_ac = _vCGWheelPos_ac;
			}
		}

		/// <summary>
		/// Brake percentage is clamped into 0..100; e.g. 150 is stored as 100 and -5 as 0.
		/// </summary>
		public int nBrake
		{
			get { return _nBrake; }
			set
			{
				if (value < 0)
					_nBrake = 0;
				else if (value > 100)
					_nBrake = 100;
				else
					_nBrake = value;
			}
		}

		/// <summary>
		/// Each setter normalizes the given rotation and stores its conjugate in the paired field;
		/// for a unit quaternion the conjugate is the inverse. Writing through these setters keeps
		/// wl2pe and pe2wl inverse to each other, and likewise wl2sf and sf2wl.
		/// </summary>
		public Quaternion qOrientation_wl2pe
		{
			get { return _qOrientation_wl2pe; }
			set
			{
				_qOrientation_wl2pe = value;
				_qOrientation_wl2pe = Quaternion.Normalize(_qOrientation_wl2pe);
				_qOrientation_pe2wl = Quaternion.Conjugate(_qOrientation_wl2pe);
				_qOrientation_pe2wl = Quaternion.Normalize(_qOrientation_pe2wl);
			}
		}

		public Quaternion qOrientation_pe2wl
		{
			get { return _qOrientation_pe2wl; }
			set
			{
				_qOrientation_pe2wl = value;
				_qOrientation_pe2wl = Quaternion.Normalize(_qOrientation_pe2wl);
				_qOrientation_wl2pe = Quaternion.Conjugate(_qOrientation_pe2wl);
				_qOrientation_wl2pe = Quaternion.Normalize(_qOrientation_wl2pe);
			}
		}
		
		public Quaternion qOrientation_wl2sf
		{
			get { return _qOrientation_wl2sf; }
			set
			{
				_qOrientation_wl2sf = value;
				_qOrientation_wl2sf = Quaternion.Normalize(_qOrientation_wl2sf);
				_qOrientation_sf2wl = Quaternion.Conjugate(_qOrientation_wl2sf);
				_qOrientation_sf2wl = Quaternion.Normalize(_qOrientation_sf2wl);
			}
		}

		public Quaternion qOrientation_sf2wl
		{
			get { return _qOrientation_sf2wl; }
			set
			{
				_qOrientation_sf2wl = value;
				_qOrientation_sf2wl = Quaternion.Normalize(_qOrientation_sf2wl);
				_qOrientation_wl2sf = Quaternion.Conjugate(_qOrientation_sf2wl);
				_qOrientation_wl2sf = Quaternion.Normalize(_qOrientation_wl2sf);
			}
		}

		public Vector3 SurfaceNormal_wd = Vector3.Zero;
        public Boolean bGroundContact = false;
		public float HeightAboveGround = 0.0f;
		public Quaternion qOrientation_sf2wd = Quaternion.Identity;
		public Quaternion qOrientation_wd2sf = Quaternion.Identity;
		public Quaternion qOrientation_sf2pe = Quaternion.Identity;
		public Quaternion qOrientation_pe2sf = Quaternion.Identity;
		public bool FatalDamage = false;
		public bool bWheelStoppedDueToFrictionX = false;
		public bool bWheelStoppedDueToFrictionZ = false;
		public Vector3 RollingFrictionForce_sf = Vector3.Zero;
		public Vector3 KineticFrictionForce_sf = Vector3.Zero;
		public Vector3 StaticFrictionForce_sf = Vector3.Zero;
		public float SpringLimit = 0.3f;
		public float DampLimit = 6.5f;
		/// <summary>
		/// Shock compression and its rate, set by the caller. LimitSpringDamp clamps them in place
		/// during GetForcesMoment, so callers read back the clamped values.
		/// </summary>
		public float dLen_ac = 0.0f;
		public float dVel_ac = 0.0f;
		#endregion

		#region Contstructor
		/// <summary>
		/// Kept private so every Wheel is built from gear data through Init.
		/// </summary>
		private Wheel() { }
		public Wheel(Wheel.WheelPos wp, ref Gear3WData GearData)
		{
            Init(wp, ref GearData);
        }
        #endregion

        public void Init(Wheel.WheelPos wp, ref Gear3WData GearData)
        {
            // Copies the design position, radius, mass, width and upper shock mount of the chosen
            // wheel out of GearData.
            switch (wp)
            {
                case Wheel.WheelPos.Left:
                    vDCWheelPos_ac = GearData.vDesignCoordinatesWheelLeft_ac;
                    RadiusWheel = GearData.RadiusWheelLeft;
                    WheelMass = GearData.MassWheelLeft;
                    WheelWidth = GearData.WidthWheelLeft;
                    vDCShockAbsorberWheelUpperPos_ac = GearData.vDCShockAbsorberWheelLeftUpper_ac;
                    eWheelPos = Wheel.WheelPos.Left;
                    break;
                case Wheel.WheelPos.Right:
                    vDCWheelPos_ac = GearData.vDesignCoordinatesWheelRight_ac;
                    RadiusWheel = GearData.RadiusWheelRight;
                    WheelMass = GearData.MassWheelRight;
                    WheelWidth = GearData.WidthWheelRight;
                    vDCShockAbsorberWheelUpperPos_ac = GearData.vDCShockAbsorberWheelRightUpper_ac;
                    eWheelPos = Wheel.WheelPos.Right;
                    break;
                case Wheel.WheelPos.Center:
                    vDCWheelPos_ac = GearData.vDesignCoordinatesWheelCenter_ac;
                    RadiusWheel = GearData.RadiusWheelCenter;
                    WheelMass = GearData.MassWheelCenter;
                    WheelWidth = GearData.WidthWheelCenter;
                    vDCShockAbsorberWheelUpperPos_ac = GearData.vDCShockAbsorberWheelCenterUpper_ac;
                    eWheelPos = Wheel.WheelPos.Center;
                    break;
            }

            qOrientation_wl2pe = new Quaternion();
            qOrientation_pe2wl = new Quaternion();
            qOrientation_wl2sf = new Quaternion();
            qOrientation_sf2wl = new Quaternion();
            // Because these assignments go through the setters, they also make pe2wl and sf2wl
            // identity, since the conjugate of identity is identity.
            qOrientation_wl2pe = Quaternion.Identity;
            qOrientation_wl2sf = Quaternion.Identity;

        }

        private void CalculateLocaleInertia()
        {
            vLocalInertia.X = WheelMass * (0 * RadiusWheel * RadiusWheel + 0 * WheelWidth * WheelWidth);
            vLocalInertia.Y = vLocalInertia.X;
            // Axle inertia of a solid disc, m·r²/2; e.g. 10 kg and 0.3 m give 0.45.
            vLocalInertia.Z = WheelMass / 2 * (RadiusWheel * RadiusWheel);
        }

        public void GetForcesMoment(Quaternion qOrientation_wd2ac, out Vector3 ForceAC_ac, out Vector3 MomentAC_ac, out Vector3 ForceWheel_ac, float TimeStep)
        {
            // Only the wheel's own weight is rotated from world axes into aircraft axes.
            Vector3 GravitalForce_ac = Vector3.Transform(new Vector3(0, -WheelMass * PhysicsHelper.g, 0), qOrientation_wd2ac);

            LimitSpringDamp();

            ForceAC_ac = new Vector3();

            ForceAC_ac = Vector3.Zero;
            // Spring-damper force on the aircraft along its Y axis; e.g. SpringConstant 1000,
            // dLen_ac 0.1 and no damping give -100 N.
            ForceAC_ac.Y = -DampConstant * dVel_ac - SpringConstant * dLen_ac;

            // The force acts at the upper shock mount, so the moment is that mount's position
            // crossed with the force.
            MomentAC_ac = Vector3.Cross(vCGShockAbsorberWheelUpperPos_ac, ForceAC_ac);

            ForceWheel_ac = Vector3.Zero;

            // The wheel gets the opposite spring-damper force plus its own weight; in the example
            // above that is +100 N plus the gravity Y component.
            float ForceWheel_Y = GravitalForce_ac.Y + DampConstant * dVel_ac + SpringConstant * dLen_ac;
            ForceWheel_ac.Y += ForceWheel_Y;

            float Acc_Y = ForceWheel_Y * TimeStep / WheelMass;
            // Explicit Euler step for the lower shock part's velocity: force times TimeStep
            // divided by WheelMass.
            vSHUMWheelVel_ac.Y += ForceWheel_Y * TimeStep / WheelMass;

            // delimitting the upper lenght on Shock Absorber
            if (dVel_ac < 0)
                vWdWheelVel_ac.Y = 0;
            else
                vWdWheelVel_ac.Y += dVel_ac;

        }

        /// <summary>
        /// Clamps dLen_ac to ±SpringLimit and dVel_ac to ±DampLimit; e.g. with the default limit, a
        /// dLen_ac of -0.5 becomes -0.3.
        /// </summary>
        private void LimitSpringDamp()
        {
            if (Math.Abs(dLen_ac) > SpringLimit)
                dLen_ac = dLen_ac < 0 ? -SpringLimit : SpringLimit;

            if (Math.Abs(dVel_ac) > DampLimit)
                dVel_ac = dVel_ac < 0 ? -DampLimit : DampLimit;
        }

        public void CalculateFrictionForceMoment(Vector3 ACVelocity_ac, Vector3 ACAngluarVelocity_ac, Vector3 ACForceOnWheel_ac, Vector3 ForceWheel_ac, float mass, float dt)
        {
			RollingFrictionForce_sf = Vector3.Zero;
			KineticFrictionForce_sf = Vector3.Zero;
			StaticFrictionForce_sf = Vector3.Zero;

            // Rebuilt on each call from the current plane and surface rotations. The setter also
            // refreshes qOrientation_sf2wl, which Gear3W uses to bring the result back to aircraft
            // axes.
            qOrientation_wl2sf = qOrientation_wl2pe * qOrientation_pe2sf;
			
			// Force on wheels in wheel local coord. system [N]
			Vector3 ForceWheel_wl = Vector3.Transform(ForceWheel_ac, qOrientation_pe2wl);
			
			// Acting force on wheel in  coord. system mirroring on the surface (develop a X and Z coords.) [N]
			Vector3 ForceWheel_sf = Vector3.Transform(ForceWheel_ac, qOrientation_pe2sf);
			// Only the surface-normal component is kept; it is the normal load that scales every
			// friction magnitude below.
			ForceWheel_sf.X = 0;
			ForceWheel_sf.Z = 0;
            
            // Velocity of wheel's contact point in wheel local coord. system [m/s]
			Vector3 ACWheelVelocity_ac = ACVelocity_ac + Vector3.Cross(ACAngluarVelocity_ac, vCGWheelDynamicPos_ac);
			ACWheelVelocity_ac = Vector3.Transform(ACWheelVelocity_ac, qOrientation_pe2wl);

			// Velocity of contact point in surface coord. system (develop the Y comp.)
			Vector3 ACWheelVelocityX_wl = Vector3.Transform(new Vector3(ACWheelVelocity_ac.X, 0, 0), qOrientation_wl2sf);
			ACWheelVelocityX_wl.Y = 0;
			Vector3 ACWheelVelocityZ_wl = Vector3.Transform(new Vector3(0, 0, ACWheelVelocity_ac.Z), qOrientation_wl2sf);
			ACWheelVelocityZ_wl.Y = 0;
			
			// Acting force on wheel in wheel local coord. system [N].
			Vector3 ForceWheelX_wl = Vector3.Transform(new Vector3(ForceWheel_wl.X, 0, 0), qOrientation_wl2sf);
			ForceWheelX_wl.Y = 0;
			Vector3 ForceWheelZ_wl = Vector3.Transform(new Vector3(0, 0, ForceWheel_wl.Z), qOrientation_wl2sf);
			ForceWheelZ_wl.Y = 0;
            
			// Aircraft force on wheel, projected onto the surface coord. system [N]
			Vector3 ACForceOnWheelX_ac = Vector3.Transform(ACForceOnWheel_ac, qOrientation_pe2wl);
			// The aircraft's share of force is split into X and Z the same way; the static
			// friction cases oppose it.
			Vector3 ACForceOnWheelX_wl = Vector3.Transform(new Vector3(ACForceOnWheelX_ac.X, 0, 0), qOrientation_wl2sf);
			ACForceOnWheelX_wl.Y = 0;
			Vector3 ACForceOnWheelZ_wl = Vector3.Transform(new Vector3(0, 0, ACForceOnWheelX_ac.Z), qOrientation_wl2sf);
			ACForceOnWheelZ_wl.Y = 0;

			float TempVelocity = CalculateVelocityBrakeFactor(Math.Abs(ACWheelVelocity_ac.X));
			float Cr_Asphalt = 0;
			// Side wheels blend the rolling coefficient toward the kinetic one by brake percentage
			// times the speed factor; e.g. nBrake 50 at 20 m/s moves it 0.5*0.8375 ≈ 42% of the
			// way. The center wheel has no brake.
			if (eWheelPos != WheelPos.Center) Cr_Asphalt = PhysicsHelper.Cr_WheelOnAsphalt + ((float)nBrake / 100.0f) * (PhysicsHelper.Ck_WheelOnAsphalt - PhysicsHelper.Cr_WheelOnAsphalt) * TempVelocity;
			else Cr_Asphalt = PhysicsHelper.Cr_WheelOnAsphalt;

			// Each magnitude is the normal load times a coefficient, taken as an absolute value;
			// direction comes only from the vectors below.
			float Fr = (float)Math.Abs(ForceWheel_sf.Y * Cr_Asphalt);
			float Fk = (float)Math.Abs(ForceWheel_sf.Y * PhysicsHelper.Ck_WheelOnAsphalt);
			float Fs = (float)Math.Abs(ForceWheel_sf.Y * PhysicsHelper.Cs_WheelOnAsphalt);
            
			// When the wheel is nearly still along X and is pushed, static friction opposes the
			// push up to Fs. E.g. with Fs 500, a 300 N push is cancelled fully and an 800 N push
			// meets 500 N. The nonzero length test keeps Normalize away from a zero vector.
			if (ACWheelVelocityX_wl.Length() < 0.0001f && ACForceOnWheelX_wl.Length() != 0)
			{
				if (ACForceOnWheelX_wl.Length() >= Fs) StaticFrictionForce_sf = -(Vector3.Normalize(ACForceOnWheelX_wl) * Fs);
				else StaticFrictionForce_sf = -ACForceOnWheelX_wl;
			}

            // The Z case adds onto the X result, so static friction can act along both directions
            // at once.
            if (ACWheelVelocityZ_wl.Length() < 0.0001f && ACForceOnWheelZ_wl.Length() != 0)
			{
                if (ACForceOnWheelZ_wl.Length() >= Fs) StaticFrictionForce_sf += -(Vector3.Normalize(ACForceOnWheelZ_wl) * Fs);
				else StaticFrictionForce_sf += -ACForceOnWheelZ_wl;
			}
            
			// bWheelStoppedDueToFrictionX is updated only inside this branch, so below 0.0001 m/s
			// it keeps its last value; the Z flag below works the same way.
			if (ACWheelVelocityX_wl.Length() >= 0.0001f)
			{
				RollingFrictionForce_sf = -(Vector3.Normalize(ACWheelVelocityX_wl) * Fr);
				// tFr is the speed change this force would cause over dt on the given mass. E.g.
				// 600 N, 1000 kg and 0.02 s give 0.012 m/s, so speeds below 0.036 m/s get a third
				// of the force and set the stopped flag.
				Vector3 tFr = RollingFrictionForce_sf / mass * dt;			
				if (ACWheelVelocityX_wl.Length() < tFr.Length() * 3)
				{
                    RollingFrictionForce_sf = RollingFrictionForce_sf / 3;
					bWheelStoppedDueToFrictionX = true;
				}
                else bWheelStoppedDueToFrictionX = false;
			}
            
			// Sideways motion meets kinetic friction. Here the threshold is ten steps' worth of
			// speed change, and the force is cut to a tenth.
			if (ACWheelVelocityZ_wl.Length() >= 0.0001f)
			{
				KineticFrictionForce_sf = -(Vector3.Normalize(ACWheelVelocityZ_wl) * Fk);
				Vector3 tFr = KineticFrictionForce_sf / mass * dt;
				if (ACWheelVelocityZ_wl.Length() < tFr.Length() * 10)
				{
					KineticFrictionForce_sf = KineticFrictionForce_sf / 10;
					bWheelStoppedDueToFrictionZ = true;
				}
                else bWheelStoppedDueToFrictionZ = false;
			}

        }
		
		/// <summary>
		/// Speed factor for braking: 1 below 3 m/s, 0.25 above 40 m/s, and 1 - 0.65*v/80 in
		/// between, e.g. 0.8375 at 20 m/s.
		/// </summary>
		private float CalculateVelocityBrakeFactor(float Vel)
		{
			if (Vel < 3.0f)
				return 1.0f;
			else if (Vel > 40.0f)
				return 0.25f;
			else
				return 1.0f - 0.65f * Vel / 80.0f;
		}
    }
}
