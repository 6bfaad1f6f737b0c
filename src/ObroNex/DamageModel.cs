using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ObroNex
{
    /// <summary>
    /// Structural damage of an Aircraft1: hits on obstacles, on the ground and on another aircraft,
    /// and overstress of flaps and control surfaces above their limit speeds. A hit lowers the
    /// DamageCoefficient of the element hit; an element that reaches Fatal is torn off together
    /// with the parts that hang on it. Torn-off parts leave PECAircraft, are flagged in
    /// DamagedStructurElements and fly on as one separated part in PEStructureElements, whose
    /// simulation fills the DSE arrays that the model, the replay and the network read.
    /// </summary>
    public class DamageModel
    {
        #region Limits
        /// <summary>
        /// Impact speeds below 5 m/s (about 10 kt) are a low-speed collision: nothing breaks and
        /// LowSpeedCollision tells the game to push the two apart instead.
        /// </summary>
        const float LowSpeedCollisionSpeed = 5f;
        /// <summary>
        /// Each 10 m/s of impact speed above the low-speed limit costs one more DamageCoefficient
        /// step: from 5 m/s Light, from 15 Moderate, from 25 Severe, from 35 m/s (68 kt) Fatal.
        /// </summary>
        const float DamageStepSpeed = 10f;
        /// <summary>
        /// Flap limit speed Vfe of the P-51D, 165 mph = 73.8 m/s.
        /// </summary>
        const float Vfe = 73.8f;
        /// <summary>
        /// Manoeuvring speed Va, 252 kt = 129.6 m/s (290 mph), the speed above which the HUD
        /// shakes and the structure creaks.
        /// </summary>
        const float Va = 129.6f;
        /// <summary>
        /// Full stick deflections in degrees (P51Mustang: aileron 30, elevator 25, rudder 30).
        /// Up to Va a surface takes its full deflection; above Va the air load grows with the
        /// square of the speed, so only full * (Va / speed)^2 is allowed.
        /// </summary>
        const float FullAileron = 30f;
        const float FullElevator = 25f;
        const float FullRudder = 30f;
        /// <summary>
        /// Physics steps (1/30 s each, so 11 s) over a limit before the surface fails. Aircraft1
        /// shows ticker / 330 as VfeWarning and VaWarning.
        /// </summary>
        const int TickerLimit = 330;
        #endregion

        #region Public Members
        /// <summary>
        /// When false, nothing is damaged and the tickers stand still.
        /// </summary>
        public bool DamageModelActive = true;
        /// <summary>
        /// Every hit destroys the element hit, whatever the speed (testing, and damage reported by
        /// the host over the network).
        /// </summary>
        public bool test_ignoreSpeed = false;
        /// <summary>
        /// Aircraft1 draws its gear breaking threshold from it.
        /// </summary>
        public Random Rand = new Random();
        public int VfeDamageTicker = 0;
        public int VaAileronDamageTicker = 0;
        public int VaElevatorDamageTicker = 0;
        public int VaRudderDamageTicker = 0;
        #endregion

        #region Collisions
        /// <summary>
        /// Damage from a pylon, a tree or the ground. The obstacle stands still, so the impact
        /// speed is the aircraft's own speed. A ground contact is reported by Aircraft1 only once
        /// its contact model has judged the contact fatal or a gear leg has broken, so it is never
        /// a low-speed collision and always costs at least one step.
        /// </summary>
        /// <param name="element">element hit; several bits (a network damage word) hit each of them</param>
        public void CalculateDamageStaticObstacle(Aircraft1 aircraft, Aircraft1.EStructureElements element, bool groundContact)
        {
            if (!DamageModelActive)
            {
                return;
            }
            float speed = aircraft.Velocity_wd.Length();
            aircraft.LowSpeedCollision = !groundContact && IsLowSpeed(speed);
            if (!aircraft.LowSpeedCollision)
            {
                DamageElements(aircraft, element, DamageSteps(speed));
            }
        }

        /// <summary>
        /// Damage from two aircraft touching: both take the same damage, from their relative
        /// speed. Below the low-speed limit nothing breaks and both get LowSpeedCollision.
        /// </summary>
        public void CalculateDamageAircrafts(Aircraft1 aircraft, Aircraft1.EStructureElements element, Aircraft1 opponent, Aircraft1.EStructureElements opponentElement)
        {
            if (!DamageModelActive)
            {
                return;
            }
            float speed = (aircraft.Velocity_wd - opponent.Velocity_wd).Length();
            aircraft.LowSpeedCollision = IsLowSpeed(speed);
            opponent.LowSpeedCollision = aircraft.LowSpeedCollision;
            if (!aircraft.LowSpeedCollision)
            {
                int steps = DamageSteps(speed);
                DamageElements(aircraft, element, steps);
                DamageElements(opponent, opponentElement, steps);
            }
        }
        #endregion

        #region Overspeed
        /// <summary>
        /// Flaps extended above Vfe: at the limit both flaps are torn off.
        /// </summary>
        public void CheckVfeDamage(Aircraft1 aircraft)
        {
            bool over = Airspeed(aircraft) > Vfe && aircraft.FlapsDeflection != 0f;
            VfeDamageTicker = Tick(aircraft, VfeDamageTicker, over,
                Aircraft1.EStructureElements.WingRightFlap | Aircraft1.EStructureElements.WingLeftFlap);
        }

        /// <summary>
        /// Ailerons deflected more than Va allows: at the limit both ailerons are torn off.
        /// </summary>
        public void CheckVaAileronDamage(Aircraft1 aircraft)
        {
            VaAileronDamageTicker = Tick(aircraft, VaAileronDamageTicker, BeyondVa(aircraft, aircraft.AileronsDeflection, FullAileron),
                Aircraft1.EStructureElements.WingRightAileron | Aircraft1.EStructureElements.WingLeftAileron);
        }

        /// <summary>
        /// Elevator (trim included) deflected more than Va allows: at the limit it is torn off.
        /// </summary>
        public void CheckVaElevatorDamage(Aircraft1 aircraft)
        {
            VaElevatorDamageTicker = Tick(aircraft, VaElevatorDamageTicker, BeyondVa(aircraft, aircraft.ElevatorDeflection, FullElevator),
                Aircraft1.EStructureElements.Elevator);
        }

        /// <summary>
        /// Rudder deflected more than Va allows: at the limit it is torn off.
        /// </summary>
        public void CheckVaRudderDamage(Aircraft1 aircraft)
        {
            VaRudderDamageTicker = Tick(aircraft, VaRudderDamageTicker, BeyondVa(aircraft, aircraft.RudderDeflection, FullRudder),
                Aircraft1.EStructureElements.Rudder);
        }
        #endregion

        #region Auxilliary Methods
        private bool IsLowSpeed(float speed)
        {
            return !test_ignoreSpeed && speed < LowSpeedCollisionSpeed;
        }

        /// <summary>
        /// DamageCoefficient steps a hit costs: 1 up to 15 m/s, 2 up to 25, 3 up to 35, then 4
        /// and more, which is Fatal for an undamaged element.
        /// </summary>
        private int DamageSteps(float speed)
        {
            if (test_ignoreSpeed)
            {
                return (int)PhysicalElement.EDamageCoefficient.None;
            }
            return Math.Max(1, 1 + (int)((speed - LowSpeedCollisionSpeed) / DamageStepSpeed));
        }

        /// <summary>
        /// Forward speed in m/s, as the HUD shows it.
        /// </summary>
        private static float Airspeed(Aircraft1 aircraft)
        {
            return Math.Abs(aircraft.Velocity_ac.X);
        }

        private static bool BeyondVa(Aircraft1 aircraft, float deflection, float fullDeflection)
        {
            float speed = Airspeed(aircraft);
            return speed > Va && Math.Abs(deflection) > fullDeflection * (Va / speed) * (Va / speed);
        }

        /// <summary>
        /// One step of an overspeed ticker: up by one while over the limit, down by one (not below
        /// zero) otherwise or once the surfaces are gone. At the limit the surfaces are torn off
        /// and the ticker starts again from zero.
        /// </summary>
        private int Tick(Aircraft1 aircraft, int ticker, bool overLimit, Aircraft1.EStructureElements surfaces)
        {
            if (!DamageModelActive)
            {
                return ticker;
            }
            if (!overLimit || !IsAttached(aircraft, surfaces))
            {
                return Math.Max(0, ticker - 1);
            }
            if (++ticker < TickerLimit)
            {
                return ticker;
            }
            foreach (Aircraft1.EStructureElements e in aircraft.SEEnums)
            {
                if ((surfaces & e) != 0)
                {
                    Detach(aircraft, e);
                }
            }
            return 0;
        }

        private static bool IsAttached(Aircraft1 aircraft, Aircraft1.EStructureElements elements)
        {
            foreach (Aircraft1.EStructureElements e in aircraft.SEEnums)
            {
                if ((elements & e) != 0 && aircraft.PECAircraft.PhysicalElements.ContainsKey((long)e))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lowers the DamageCoefficient of each element in elements that is still attached. An
        /// element reaching Fatal is torn off; a gear leg has only broken or whole, so any hit
        /// tears it off; a hit on the engine, cockpit or the fuselage behind it wrecks the whole
        /// aircraft. Bits that name no structure element are ignored.
        /// </summary>
        private void DamageElements(Aircraft1 aircraft, Aircraft1.EStructureElements elements, int steps)
        {
            foreach (Aircraft1.EStructureElements e in aircraft.SEEnums)
            {
                PhysicalElement pe = aircraft.PECAircraft.GetPhysicalElement((int)e);
                if ((elements & e) == 0 || pe == null)
                {
                    continue;
                }
                if ((e & Fuselage) != 0)
                {
                    BreakUp(aircraft);
                }
                else if ((e & GearLegs) != 0 || (int)pe.DamageCoefficient - steps <= (int)PhysicalElement.EDamageCoefficient.Fatal)
                {
                    Detach(aircraft, e);
                }
                else
                {
                    pe.DamageCoefficient = (PhysicalElement.EDamageCoefficient)((int)pe.DamageCoefficient - steps);
                }
            }
        }

        const Aircraft1.EStructureElements Fuselage = Aircraft1.EStructureElements.FuselageMotor |
            Aircraft1.EStructureElements.FuselageCockpit | Aircraft1.EStructureElements.FuselageTailStart;

        const Aircraft1.EStructureElements GearLegs = Aircraft1.EStructureElements.GearLeftWheel |
            Aircraft1.EStructureElements.GearRightWheel | Aircraft1.EStructureElements.GearCenterWheel;

        /// <summary>
        /// The aircraft is fubar and falls apart into its two wings, the tail, the engine and the
        /// cockpit. The cockpit flies on its own, because the game follows DSE index 1 from now on.
        /// </summary>
        private void BreakUp(Aircraft1 aircraft)
        {
            aircraft.fubar = true;
            Detach(aircraft, Aircraft1.EStructureElements.WingRightFuselageSection);
            Detach(aircraft, Aircraft1.EStructureElements.WingLeftFuselageSection);
            Detach(aircraft, Aircraft1.EStructureElements.FuselageTailStart);
            foreach (Aircraft1.EStructureElements e in aircraft.SEEnums)
            {
                Detach(aircraft, e);
            }
        }

        /// <summary>
        /// The parts that are torn off with an element: a wing section takes the sections outboard
        /// of it with their flap and aileron (and the main gear leg, which sits in the flap
        /// section), the fuselage tail takes the tail end, which takes fin, rudder, stabilisers,
        /// elevator and tail wheel; a fin or stabiliser root takes its tip, the fin root also the
        /// rudder.
        /// </summary>
        private static Aircraft1.EStructureElements Dependents(Aircraft1.EStructureElements element)
        {
            switch (element)
            {
                case Aircraft1.EStructureElements.WingRightFuselageSection:
                    return Aircraft1.EStructureElements.WingRightFlapSection | Dependents(Aircraft1.EStructureElements.WingRightFlapSection);
                case Aircraft1.EStructureElements.WingRightFlapSection:
                    return Aircraft1.EStructureElements.WingRightFlap | Aircraft1.EStructureElements.GearRightWheel |
                        Aircraft1.EStructureElements.WingRightAileronSection | Dependents(Aircraft1.EStructureElements.WingRightAileronSection);
                case Aircraft1.EStructureElements.WingRightAileronSection:
                    return Aircraft1.EStructureElements.WingRightAileron | Aircraft1.EStructureElements.WingRightTipSection;
                case Aircraft1.EStructureElements.WingLeftFuselageSection:
                    return Aircraft1.EStructureElements.WingLeftFlapSection | Dependents(Aircraft1.EStructureElements.WingLeftFlapSection);
                case Aircraft1.EStructureElements.WingLeftFlapSection:
                    return Aircraft1.EStructureElements.WingLeftFlap | Aircraft1.EStructureElements.GearLeftWheel |
                        Aircraft1.EStructureElements.WingLeftAileronSection | Dependents(Aircraft1.EStructureElements.WingLeftAileronSection);
                case Aircraft1.EStructureElements.WingLeftAileronSection:
                    return Aircraft1.EStructureElements.WingLeftAileron | Aircraft1.EStructureElements.WingLeftTipSection;
                case Aircraft1.EStructureElements.FuselageTailStart:
                    return Aircraft1.EStructureElements.FuselageTailEnd | Dependents(Aircraft1.EStructureElements.FuselageTailEnd);
                case Aircraft1.EStructureElements.FuselageTailEnd:
                    return Aircraft1.EStructureElements.RudderFuselageSection | Dependents(Aircraft1.EStructureElements.RudderFuselageSection) |
                        Aircraft1.EStructureElements.RudderLower | Aircraft1.EStructureElements.GearCenterWheel | Aircraft1.EStructureElements.Elevator |
                        Aircraft1.EStructureElements.ElevatorRightFuselageSection | Aircraft1.EStructureElements.ElevatorRightTipSection |
                        Aircraft1.EStructureElements.ElevatorLeftFuselageSection | Aircraft1.EStructureElements.ElevatorLeftTipSection;
                case Aircraft1.EStructureElements.RudderFuselageSection:
                    return Aircraft1.EStructureElements.RudderTipSection | Aircraft1.EStructureElements.Rudder;
                case Aircraft1.EStructureElements.ElevatorRightFuselageSection:
                    return Aircraft1.EStructureElements.ElevatorRightTipSection;
                case Aircraft1.EStructureElements.ElevatorLeftFuselageSection:
                    return Aircraft1.EStructureElements.ElevatorLeftTipSection;
                default:
                    return Aircraft1.EStructureElements.Null;
            }
        }

        /// <summary>
        /// The lift sections a control surface deflects; without the surface they keep their lift
        /// but no longer follow the control.
        /// </summary>
        private static Aircraft1.EStructureElements ControlledSections(Aircraft1.EStructureElements surface)
        {
            switch (surface)
            {
                case Aircraft1.EStructureElements.WingRightFlap:
                    return Aircraft1.EStructureElements.WingRightFuselageSection | Aircraft1.EStructureElements.WingRightFlapSection;
                case Aircraft1.EStructureElements.WingLeftFlap:
                    return Aircraft1.EStructureElements.WingLeftFuselageSection | Aircraft1.EStructureElements.WingLeftFlapSection;
                case Aircraft1.EStructureElements.WingRightAileron:
                    return Aircraft1.EStructureElements.WingRightAileronSection;
                case Aircraft1.EStructureElements.WingLeftAileron:
                    return Aircraft1.EStructureElements.WingLeftAileronSection;
                case Aircraft1.EStructureElements.Rudder:
                    return Aircraft1.EStructureElements.RudderFuselageSection | Aircraft1.EStructureElements.RudderTipSection;
                case Aircraft1.EStructureElements.Elevator:
                    return Aircraft1.EStructureElements.ElevatorRightFuselageSection | Aircraft1.EStructureElements.ElevatorRightTipSection |
                        Aircraft1.EStructureElements.ElevatorLeftFuselageSection | Aircraft1.EStructureElements.ElevatorLeftTipSection;
                default:
                    return Aircraft1.EStructureElements.Null;
            }
        }

        /// <summary>
        /// The aircraft's own contact points (Aircraft1.FinalizeInit) that sit on an element, so
        /// that a torn-off wing tip, stabiliser tip, fin tip or tail no longer touches the ground.
        /// </summary>
        private static uint ContactPointsOn(Aircraft1.EStructureElements element)
        {
            switch (element)
            {
                case Aircraft1.EStructureElements.WingRightTipSection:
                    return ContactPoints.CPLocRightWing;
                case Aircraft1.EStructureElements.WingLeftTipSection:
                    return ContactPoints.CPLocLeftWing;
                case Aircraft1.EStructureElements.ElevatorRightTipSection:
                    return (uint)(ContactPoint.CPLocation.CPElevatorRightFront | ContactPoint.CPLocation.CPElevatorRightRear);
                case Aircraft1.EStructureElements.ElevatorLeftTipSection:
                    return (uint)(ContactPoint.CPLocation.CPElevatorLeftFront | ContactPoint.CPLocation.CPElevatorLeftRear);
                case Aircraft1.EStructureElements.RudderTipSection:
                    return (uint)(ContactPoint.CPLocation.CPRudderFront | ContactPoint.CPLocation.CPRudderRear);
                case Aircraft1.EStructureElements.FuselageTailEnd:
                    return ContactPoints.CPLocTail;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Tears element and its dependents off the aircraft. They become one separated part (the
        /// element itself, or a composition of several) that starts with the aircraft's motion at
        /// its place and is simulated by Aircraft1.SimulationStepSeperatedAircraftParts. The rest
        /// of the aircraft gets its new mass, centre of gravity and inertia.
        /// </summary>
        private void Detach(Aircraft1 aircraft, Aircraft1.EStructureElements element)
        {
            PhysicalElementComposition pec = aircraft.PECAircraft;
            if (pec.GetPhysicalElement((int)element) == null)
            {
                return;
            }

            Aircraft1.EStructureElements group = element | Dependents(element);
            List<PhysicalElement> parts = new List<PhysicalElement>();
            foreach (Aircraft1.EStructureElements e in aircraft.SEEnums)
            {
                PhysicalElement pe = pec.GetPhysicalElement((int)e);
                if ((group & e) == 0 || pe == null)
                {
                    continue;
                }
                parts.Add(pe);
                pec.RemovePE((int)e);
                pe.DamageCoefficient = PhysicalElement.EDamageCoefficient.Fatal;
                aircraft.DamagedStructurElements[aircraft.MapeSE2Index[e]] = true;
                pe.CalculateCoG(0f, Vector3.Zero);
            }

            PhysicalElement part = parts[0];
            if (parts.Count > 1)
            {
                PhysicalElementComposition composition = new PhysicalElementComposition();
                foreach (PhysicalElement pe in parts)
                {
                    composition.AddPE((long)pe.eStructureElement, pe);
                }
                AddCorners(composition);
                composition.CalculateCoG(0f, Vector3.Zero);
                composition.CalculateInertia();
                part = composition;
            }

            // Start at its place on the aircraft, with the aircraft's velocity there (omega x r).
            Quaternion q = pec.qOrientation_pe2wd;
            Vector3 r_pe = part.CoG_pe - pec.CoG_pe;
            part.qOrientation_pe2wd = q;
            part.qOrientation_wd2pe = pec.qOrientation_wd2pe;
            part.Position_wd = aircraft.Position_wd + Vector3.Transform(r_pe, q);
            part.Position_pe = Vector3.Transform(part.Position_wd, part.qOrientation_wd2pe);
            part.Velocity_wd = aircraft.Velocity_wd + Vector3.Transform(Vector3.Cross(aircraft.AngularVelocity_ac, r_pe), q);
            part.Velocity_pe = Vector3.Transform(part.Velocity_wd, part.qOrientation_wd2pe);
            part.AngularVelocity_pe = aircraft.AngularVelocity_ac;
            aircraft.PEStructureElements.Add(part);

            foreach (PhysicalElement pe in parts)
            {
                Aircraft1.EStructureElements e = pe.eStructureElement;
                int index = aircraft.MapeSE2Index[e];
                pe.Position_wd = part.Position_wd + Vector3.Transform(pe.CGCoordinates_pe, q);
                pe.Velocity_wd = part.Velocity_wd;
                pe.qOrientation_pe2wd = q;
                pe.qOrientation_wd2pe = part.qOrientation_wd2pe;
                aircraft.DSEPositions_wd[index] = pe.Position_wd;
                aircraft.DSEOrientations_wd[index] = q;
                aircraft.DSECentersOfGravity_pe[index] = pe.CoG_pe;
                aircraft.DSEVelocities_wd[index] = pe.Velocity_wd;

                DisableControl(aircraft, ControlledSections(e));
                uint contactPoints = ContactPointsOn(e);
                foreach (ContactPoint.CPLocation cp in new List<ContactPoint.CPLocation>(pec.ContactPoints.Keys))
                {
                    if (((uint)cp & contactPoints) != 0)
                    {
                        pec.ContactPoints.Remove(cp);
                    }
                }
            }
            // A torn-off gear leg no longer carries its wheel.
            aircraft.Gear.WheelLeft.FatalDamage |= (group & Aircraft1.EStructureElements.GearLeftWheel) != 0;
            aircraft.Gear.WheelRight.FatalDamage |= (group & Aircraft1.EStructureElements.GearRightWheel) != 0;
            aircraft.Gear.WheelCenter.FatalDamage |= (group & Aircraft1.EStructureElements.GearCenterWheel) != 0;

            RecalculateAircraft(aircraft);
        }

        private static void DisableControl(Aircraft1 aircraft, Aircraft1.EStructureElements sections)
        {
            foreach (Aircraft1.EStructureElements e in aircraft.SEEnums)
            {
                PhysicalLiftElement section = aircraft.PECAircraft.GetPhysicalElement((int)e) as PhysicalLiftElement;
                if ((sections & e) != 0 && section != null)
                {
                    section.bCtrlSurface = false;
                }
            }
        }

        /// <summary>
        /// A composition only touches the ground at its contact points; it gets the eight corners
        /// of the box around its elements' corners.
        /// </summary>
        private static void AddCorners(PhysicalElementComposition composition)
        {
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);
            foreach (PhysicalElement pe in composition.PhysicalElements.Values)
            {
                foreach (ContactPoint cp in pe.ContactPoints.Values)
                {
                    min = Vector3.Min(min, cp.DCCordinates_pe);
                    max = Vector3.Max(max, cp.DCCordinates_pe);
                }
            }
            // x grows towards the tail, z towards the left wing.
            AddCorner(composition, ContactPoint.CPLocation.CPUpperRightFront, new Vector3(min.X, max.Y, min.Z));
            AddCorner(composition, ContactPoint.CPLocation.CPUpperRightBack, new Vector3(max.X, max.Y, min.Z));
            AddCorner(composition, ContactPoint.CPLocation.CPLowerRightFront, new Vector3(min.X, min.Y, min.Z));
            AddCorner(composition, ContactPoint.CPLocation.CPLowerRightBack, new Vector3(max.X, min.Y, min.Z));
            AddCorner(composition, ContactPoint.CPLocation.CPUpperLeftFront, new Vector3(min.X, max.Y, max.Z));
            AddCorner(composition, ContactPoint.CPLocation.CPUpperLeftBack, new Vector3(max.X, max.Y, max.Z));
            AddCorner(composition, ContactPoint.CPLocation.CPLowerLeftFront, new Vector3(min.X, min.Y, max.Z));
            AddCorner(composition, ContactPoint.CPLocation.CPLowerLeftBack, new Vector3(max.X, min.Y, max.Z));
        }

        private static void AddCorner(PhysicalElementComposition composition, ContactPoint.CPLocation location, Vector3 position)
        {
            composition.ContactPoints.Add(location, new ContactPoint(position, location));
        }

        /// <summary>
        /// New mass, centre of gravity, inertia and weight of what is left of the aircraft. The
        /// position and the gear are moved along, because both are measured from the centre of
        /// gravity.
        /// </summary>
        private static void RecalculateAircraft(Aircraft1 aircraft)
        {
            PhysicalElementComposition pec = aircraft.PECAircraft;
            if (pec.PhysicalElements.Count == 0)
            {
                return;
            }
            Vector3 oldCoG = pec.CoG_pe;
            pec.CalculateCoG(0f, Vector3.Zero);
            pec.CalculateInertia();
            Vector3 shift = pec.CoG_pe - oldCoG;

            aircraft.Position_wd += Vector3.Transform(shift, pec.qOrientation_pe2wd);
            aircraft.Position_ac = Vector3.Transform(aircraft.Position_wd, pec.qOrientation_wd2pe);
            pec.Position_wd = aircraft.Position_wd;
            pec.Position_pe = aircraft.Position_ac;
            aircraft.GravityForce_wd = new Vector3(0f, -PhysicsHelper.g * pec.Mass, 0f);

            foreach (Wheel wheel in new Wheel[] { aircraft.Gear.WheelLeft, aircraft.Gear.WheelRight, aircraft.Gear.WheelCenter })
            {
                // Setting vCGWheelPos_ac resets the strut; its compression is kept.
                Vector3 strut = wheel.vSHUMWheelPos_ac;
                wheel.vCGShockAbsorberWheelUpperPos_ac -= shift;
                wheel.vCGWheelPos_ac -= shift;
                wheel.vSHUMWheelPos_ac = strut;
            }
        }
        #endregion
    }
}
