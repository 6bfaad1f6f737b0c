using System;
using Microsoft.Xna.Framework;
using ObroNex;
using Xunit;
using SE = ObroNex.Aircraft1.EStructureElements;

namespace FlightAdventure2.Tests
{
    public class DamageModelTests
    {
        const float Step = 1f / 30f;   // the game's physics step

        /// <summary>
        /// A P-51 from the game's physics data, flying level along world -X at the given speed (m/s),
        /// 1000 m up and east of the terrain grid, where the ground is flat at height 0.
        /// </summary>
        static Aircraft1 Flying(float speed)
        {
            Aircraft1 aircraft = TestContent.NewAircraft();
            aircraft.InitializeSimulation(new Vector3(-speed, 0f, 0f), Vector3.Zero, new Vector3(90000f, 1000f, 0f), Quaternion.Identity);
            return aircraft;
        }

        /// <summary>
        /// Passes back the current position and orientation, so only the velocity changes.
        /// </summary>
        static void SetSpeed(Aircraft1 aircraft, float speed)
        {
            aircraft.UpdateSimulation(new Vector3(-speed, 0f, 0f), Vector3.Zero, aircraft.Position_wd, aircraft.PECAircraft.qOrientation_pe2wd);
        }

        static bool Attached(Aircraft1 aircraft, SE element)
        {
            return aircraft.PECAircraft.PhysicalElements.ContainsKey((long)element);
        }

        /// <summary>
        /// An element counts as torn off only if it has left PhysicalElements and its flag is set.
        /// A structure element the aircraft never had, such as RudderLower, is neither attached nor
        /// detached.
        /// </summary>
        static bool Detached(Aircraft1 aircraft, SE element)
        {
            return !Attached(aircraft, element) && aircraft.DamagedStructurElements[aircraft.MapeSE2Index[element]];
        }

        static PhysicalElement Element(Aircraft1 aircraft, SE element)
        {
            return aircraft.PECAircraft.PhysicalElements[(long)element];
        }

        static void AssertNear(Vector3 expected, Vector3 actual, float tolerance)
        {
            Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void ObstacleHitAtSpeedTearsOffTheElementWithTheStructureThatHangsOnIt()
        {
            Aircraft1 aircraft = Flying(60f);
            DamageModel damageModel = new DamageModel();
            Vector3 position = aircraft.Position_wd;
            Vector3 cog = aircraft.CoG_ac;
            float mass = aircraft.PECAircraft.Mass;
            // The three parts expected to go with the aileron section: the section itself, the tip
            // outboard of it and the aileron hinged on it.
            float outerWingMass = Element(aircraft, SE.WingLeftAileronSection).ADElementData.fMass +
                Element(aircraft, SE.WingLeftTipSection).ADElementData.fMass + Element(aircraft, SE.WingLeftAileron).ADElementData.fMass;
            Vector3 tip = Element(aircraft, SE.WingLeftTipSection).ADElementData.vDesignCoordinates_ac;

            // The last argument is false here; the ground-contact tests pass true.
            damageModel.CalculateDamageStaticObstacle(aircraft, SE.WingLeftAileronSection, false);

            Assert.False(aircraft.LowSpeedCollision);
            Assert.False(aircraft.fubar);
            Assert.True(Detached(aircraft, SE.WingLeftAileronSection));
            Assert.True(Detached(aircraft, SE.WingLeftTipSection));
            Assert.True(Detached(aircraft, SE.WingLeftAileron));
            Assert.True(Attached(aircraft, SE.WingLeftFlapSection));
            Assert.True(Attached(aircraft, SE.WingLeftFlap));
            Assert.False(aircraft.DamagedStructurElements[aircraft.MapeSE2Index[SE.WingLeftFlapSection]]);
            // The three lost parts leave as one separated structure.
            Assert.Single(aircraft.PEStructureElements);
            // What is left is lighter and no longer touches the ground with the lost wing tip.
            Assert.Equal(mass - outerWingMass, aircraft.PECAircraft.Mass, 2);
            // Gravity is recomputed from the lighter mass, to one decimal place.
            Assert.Equal(-PhysicsHelper.g * aircraft.PECAircraft.Mass, aircraft.GravityForce_wd.Y, 1);
            Assert.False(aircraft.PECAircraft.ContactPoints.ContainsKey(ContactPoint.CPLocation.CPWingLeftFront));
            // The torn-off tip starts where it was on the aircraft ...
            int tipIndex = aircraft.MapeSE2Index[SE.WingLeftTipSection];
            // With identity orientation the tip's world position is the aircraft position plus the
            // tip's design coordinates minus the centre of gravity, with no rotation in between.
            AssertNear(position + tip - cog, aircraft.DSEPositions_wd[tipIndex], 0.01f);
            Assert.Equal(tip, aircraft.DSECentersOfGravity_pe[tipIndex]);

            // ... and flies on (2 m per step at 60 m/s) and falls.
            Vector3 tipPosition = aircraft.DSEPositions_wd[tipIndex];
            aircraft.SimulationStepSeperatedAircraftParts(Step, new Terrain());
            // At 60 m/s one step of 1/30 s moves it 2 m along -X. The 1.8 to 2.1 range leaves room
            // for whatever else acts on it in that step.
            Assert.InRange(tipPosition.X - aircraft.DSEPositions_wd[tipIndex].X, 1.8f, 2.1f);
            Assert.True(aircraft.DSEPositions_wd[tipIndex].Y < tipPosition.Y);

            // The tail end takes fin, rudder, stabilisers, elevator and tail wheel with it.
            damageModel.CalculateDamageStaticObstacle(aircraft, SE.FuselageTailEnd, false);

            foreach (SE element in new SE[] { SE.FuselageTailEnd, SE.RudderFuselageSection, SE.RudderTipSection, SE.Rudder, SE.Elevator,
                SE.ElevatorRightFuselageSection, SE.ElevatorRightTipSection, SE.ElevatorLeftFuselageSection, SE.ElevatorLeftTipSection, SE.GearCenterWheel })
            {
                Assert.True(Detached(aircraft, element), element.ToString());
            }
            Assert.True(Attached(aircraft, SE.FuselageTailStart));
            Assert.True(aircraft.Gear.WheelCenter.FatalDamage);
            // The tail is a second separated structure beside the outer wing.
            Assert.Equal(2, aircraft.PEStructureElements.Count);
            Assert.False(aircraft.fubar);
        }

        [Fact]
        public void FuselageHitWrecksTheAircraftAndTheCockpitFliesOnAlone()
        {
            Aircraft1 aircraft = Flying(60f);
            DamageModel damageModel = new DamageModel();
            Vector3 cockpit = aircraft.Position_wd + Element(aircraft, SE.FuselageCockpit).ADElementData.vDesignCoordinates_ac - aircraft.CoG_ac;

            damageModel.CalculateDamageStaticObstacle(aircraft, SE.FuselageCockpit, false);

            Assert.True(aircraft.fubar);
            Assert.Empty(aircraft.PECAircraft.PhysicalElements);
            // Index i of SEEnums matches index i of DamagedStructurElements.
            for (int i = 0; i < aircraft.SEEnums.Length; i++)
            {
                // RudderLower is not part of this aircraft.
                Assert.Equal(aircraft.SEEnums[i] != SE.RudderLower, aircraft.DamagedStructurElements[i]);
            }
            // Two wings, the tail, the engine and the cockpit.
            Assert.Equal(5, aircraft.PEStructureElements.Count);
            Assert.Contains(aircraft.PEStructureElements, p => p.eStructureElement == SE.FuselageCockpit && !(p is PhysicalElementComposition));
            // The DSE arrays are indexed by structure element index, as in the first test; index 1
            // is taken here to be the cockpit's.
            AssertNear(cockpit, aircraft.DSEPositions_wd[1], 0.01f);
            // The separated cockpit keeps the aircraft's velocity of 60 m/s along -X.
            AssertNear(new Vector3(-60f, 0f, 0f), aircraft.DSEVelocities_wd[1], 0.01f);

            aircraft.SimulationStep(Step, new Terrain(), 0f, 0f, 0f, true);

            // One full simulation step moves it about 60 × 1/30 = 2 m along -X.
            Assert.InRange(cockpit.X - aircraft.DSEPositions_wd[1].X, 1.8f, 2.1f);
        }

        [Fact]
        public void SlowerHitOnlyWeakensTheElementAndABumpDoesNothing()
        {
            Aircraft1 aircraft = Flying(3f);
            DamageModel damageModel = new DamageModel();
            PhysicalElement tip = Element(aircraft, SE.WingLeftTipSection);

            // At 3 m/s the hit only sets LowSpeedCollision and the tip takes no damage.
            damageModel.CalculateDamageStaticObstacle(aircraft, SE.WingLeftTipSection, false);

            Assert.True(aircraft.LowSpeedCollision);
            Assert.Equal(PhysicalElement.EDamageCoefficient.None, tip.DamageCoefficient);

            SetSpeed(aircraft, 20f);
            // At 20 m/s the tip is weakened to Moderate but stays on, and no structure separates.
            damageModel.CalculateDamageStaticObstacle(aircraft, SE.WingLeftTipSection, false);

            Assert.False(aircraft.LowSpeedCollision);
            Assert.Equal(PhysicalElement.EDamageCoefficient.Moderate, tip.DamageCoefficient);
            Assert.True(Attached(aircraft, SE.WingLeftTipSection));
            Assert.Empty(aircraft.PEStructureElements);

            // Hits add up: a second one like it breaks the tip off.
            damageModel.CalculateDamageStaticObstacle(aircraft, SE.WingLeftTipSection, false);

            Assert.True(Detached(aircraft, SE.WingLeftTipSection));
            // Only the tip goes; the aileron section inboard of it stays.
            Assert.True(Attached(aircraft, SE.WingLeftAileronSection));
        }

        [Fact]
        public void GroundContactIsNeverALowSpeedBump()
        {
            Aircraft1 aircraft = Flying(3f);
            DamageModel damageModel = new DamageModel();

            // The same 3 m/s, but as ground contact, gives Light damage rather than a low-speed
            // bump.
            damageModel.CalculateDamageStaticObstacle(aircraft, SE.WingRightTipSection, true);

            Assert.False(aircraft.LowSpeedCollision);
            Assert.Equal(PhysicalElement.EDamageCoefficient.Light, Element(aircraft, SE.WingRightTipSection).DamageCoefficient);
        }

        [Fact]
        public void WingHittingTheGroundHardTearsTheWholeWingOff()
        {
            // Rolled 40 degrees right wing down, the right wing tip 1.5 m into the ground, gear up,
            // at 70 m/s: Aircraft1's contact model finds the contact fatal (the wing tip slides
            // faster than 60 m/s) and its DoDamage reports it in the step after.
            Aircraft1 aircraft = TestContent.NewAircraft();
            aircraft.InitializeSimulation(new Vector3(-70f, 0f, 0f), Vector3.Zero, new Vector3(90000f, 2f, 0f),
                Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(-40f)));
            aircraft.bGearUp = true;
            Terrain terrain = new Terrain();

            // The loop runs at most five steps and stops as soon as the wing root has gone.
            for (int i = 0; i < 5 && Attached(aircraft, SE.WingRightFuselageSection); i++)
            {
                aircraft.SimulationStep(Step, terrain, 0f, 0f, 0f, true);
            }

            // The whole right wing goes, including the flap, the aileron and the right gear wheel
            // mounted on it.
            foreach (SE element in new SE[] { SE.WingRightFuselageSection, SE.WingRightFlapSection, SE.WingRightAileronSection,
                SE.WingRightTipSection, SE.WingRightFlap, SE.WingRightAileron, SE.GearRightWheel })
            {
                Assert.True(Detached(aircraft, element), element.ToString());
            }
            Assert.True(Attached(aircraft, SE.WingLeftFuselageSection));
            Assert.False(aircraft.fubar);
        }

        [Fact]
        public void BrokenGearLegFallsOffAndNoLongerCarriesItsWheel()
        {
            Aircraft1 aircraft = Flying(1f);
            DamageModel damageModel = new DamageModel();

            // At only 1 m/s a gear hit with ground contact still breaks the right leg off.
            damageModel.CalculateDamageStaticObstacle(aircraft, SE.GearRightWheel, true);

            Assert.True(Detached(aircraft, SE.GearRightWheel));
            Assert.True(aircraft.Gear.WheelRight.FatalDamage);
            Assert.True(Attached(aircraft, SE.GearLeftWheel));
            Assert.False(aircraft.Gear.WheelLeft.FatalDamage);
        }

        [Fact]
        public void CollidingAircraftAreBothDamagedByTheirRelativeSpeed()
        {
            Aircraft1 aircraft = Flying(100f);
            Aircraft1 opponent = Flying(80f);
            DamageModel damageModel = new DamageModel();

            // Both fly along -X, so the relative speed is 100 - 80 = 20 m/s, the same as the
            // obstacle hit that gave Moderate. Each aircraft is damaged only at the element that
            // was hit.
            damageModel.CalculateDamageAircrafts(aircraft, SE.WingLeftTipSection, opponent, SE.WingRightTipSection);

            Assert.False(aircraft.LowSpeedCollision);
            Assert.False(opponent.LowSpeedCollision);
            Assert.Equal(PhysicalElement.EDamageCoefficient.Moderate, Element(aircraft, SE.WingLeftTipSection).DamageCoefficient);
            Assert.Equal(PhysicalElement.EDamageCoefficient.Moderate, Element(opponent, SE.WingRightTipSection).DamageCoefficient);
            Assert.Equal(PhysicalElement.EDamageCoefficient.None, Element(aircraft, SE.WingRightTipSection).DamageCoefficient);
        }

        [Fact]
        public void AircraftTouchingAtLowRelativeSpeedAreLeftToTheGameToPushApart()
        {
            Aircraft1 aircraft = Flying(100f);
            Aircraft1 opponent = Flying(97f);
            DamageModel damageModel = new DamageModel();

            // Relative speed 100 - 97 = 3 m/s, as slow as the obstacle bump that did nothing.
            damageModel.CalculateDamageAircrafts(aircraft, SE.FuselageCockpit, opponent, SE.FuselageCockpit);

            Assert.True(aircraft.LowSpeedCollision);
            Assert.True(opponent.LowSpeedCollision);
            Assert.False(aircraft.fubar || opponent.fubar);
            Assert.Empty(aircraft.PEStructureElements);
            Assert.Empty(opponent.PEStructureElements);
        }

        [Fact]
        public void InactiveDamageModelDamagesNothing()
        {
            Aircraft1 aircraft = Flying(160f);
            // Opposite directions give a relative speed of 320 m/s. An aileron deflection of 30
            // degrees at 160 m/s is beyond the 19.7 degrees allowed, and 400 checks are more than
            // the 330 that tear a surface off. Even so, nothing may change.
            Aircraft1 opponent = Flying(-160f);
            DamageModel damageModel = new DamageModel();
            damageModel.DamageModelActive = false;
            aircraft.AileronsDeflection = 30f;

            damageModel.CalculateDamageStaticObstacle(aircraft, SE.FuselageCockpit, false);
            damageModel.CalculateDamageStaticObstacle(aircraft, SE.WingLeftTipSection, true);
            damageModel.CalculateDamageAircrafts(aircraft, SE.WingRightTipSection, opponent, SE.FuselageMotor);
            for (int i = 0; i < 400; i++)
            {
                damageModel.CheckVaAileronDamage(aircraft);
            }

            Assert.False(aircraft.fubar || opponent.fubar);
            Assert.Equal(0, damageModel.VaAileronDamageTicker);
            Assert.DoesNotContain(true, aircraft.DamagedStructurElements);
            Assert.DoesNotContain(true, opponent.DamagedStructurElements);
            Assert.Equal(PhysicalElement.EDamageCoefficient.None, Element(aircraft, SE.WingLeftTipSection).DamageCoefficient);
            Assert.Equal(PhysicalElement.EDamageCoefficient.None, Element(aircraft, SE.WingRightTipSection).DamageCoefficient);
        }

        [Fact]
        public void IgnoringSpeedTearsOffEveryElementNamedWhateverTheSpeed()
        {
            // The way FAGame applies a damage word from the host: bit 31 marks an aircraft hit.
            Aircraft1 aircraft = Flying(0f);
            DamageModel damageModel = new DamageModel();
            damageModel.test_ignoreSpeed = true;
            // SE values combine as bit flags, so one word names both elements together with the
            // aircraft-hit bit.
            SE damageWord = (SE)unchecked((int)0x80000000) | SE.WingRightTipSection | SE.Rudder;

            damageModel.CalculateDamageStaticObstacle(aircraft, damageWord, false);

            Assert.False(aircraft.LowSpeedCollision);
            Assert.True(Detached(aircraft, SE.WingRightTipSection));
            Assert.True(Detached(aircraft, SE.Rudder));
            // The two elements separate as two structures, and exactly two flags are set.
            Assert.Equal(2, aircraft.PEStructureElements.Count);
            Assert.Equal(2, Array.FindAll(aircraft.DamagedStructurElements, d => d).Length);
            Assert.False(aircraft.fubar);
        }

        [Fact]
        public void FlapsExtendedAboveVfeTearOffAfter330Steps()
        {
            Aircraft1 aircraft = Flying(80f);   // Vfe is 73.8 m/s (165 mph)
            DamageModel damageModel = new DamageModel();
            aircraft.FlapsDeflection = 20f;

            for (int i = 0; i < 10; i++)
            {
                damageModel.CheckVfeDamage(aircraft);
            }
            Assert.Equal(10, damageModel.VfeDamageTicker);

            SetSpeed(aircraft, 70f);
            for (int i = 0; i < 4; i++)
            {
                damageModel.CheckVfeDamage(aircraft);
            }
            // Below Vfe, at 70 m/s, each check takes one off the ticker: 10 - 4 = 6.
            Assert.Equal(6, damageModel.VfeDamageTicker);

            SetSpeed(aircraft, 80f);
            for (int i = 0; i < 323; i++)
            {
                damageModel.CheckVfeDamage(aircraft);
            }
            // 6 + 323 = 329 steps: still one short of the limit.
            Assert.Equal(329, damageModel.VfeDamageTicker);
            Assert.True(Attached(aircraft, SE.WingRightFlap));

            // The 330th counted step (10 + 323 + 1 over Vfe, minus 4 under it) tears off both
            // flaps and resets the ticker.
            damageModel.CheckVfeDamage(aircraft);

            Assert.Equal(0, damageModel.VfeDamageTicker);
            Assert.True(Detached(aircraft, SE.WingRightFlap));
            Assert.True(Detached(aircraft, SE.WingLeftFlap));
            Assert.True(Attached(aircraft, SE.WingRightFlapSection));
            // Without the flaps the flap and fuselage sections no longer follow the flap lever.
            Assert.False(((PhysicalLiftElement)Element(aircraft, SE.WingRightFlapSection)).bCtrlSurface);
            Assert.False(((PhysicalLiftElement)Element(aircraft, SE.WingLeftFuselageSection)).bCtrlSurface);
            Assert.True(((PhysicalLiftElement)Element(aircraft, SE.WingRightAileronSection)).bCtrlSurface);
        }

        [Fact]
        public void VaTickerRisesOnlyForDeflectionsTheSpeedDoesNotAllowAndFallsBackBelowVa()
        {
            // At 160 m/s the ailerons may take 30 * (129.6 / 160)^2 = 19.7 degrees.
            Aircraft1 aircraft = Flying(160f);
            DamageModel damageModel = new DamageModel();

            aircraft.AileronsDeflection = 15f;
            for (int i = 0; i < 5; i++)
            {
                damageModel.CheckVaAileronDamage(aircraft);
            }
            // 15 degrees lies within the 19.7 allowed, so the ticker stays at 0.
            Assert.Equal(0, damageModel.VaAileronDamageTicker);

            aircraft.AileronsDeflection = -25f;
            for (int i = 0; i < 5; i++)
            {
                damageModel.CheckVaAileronDamage(aircraft);
            }
            // The sign does not matter: -25 exceeds 19.7 in size, so each check adds one.
            Assert.Equal(5, damageModel.VaAileronDamageTicker);

            SetSpeed(aircraft, 125f);
            aircraft.AileronsDeflection = 30f;
            for (int i = 0; i < 3; i++)
            {
                damageModel.CheckVaAileronDamage(aircraft);
            }
            // 125 m/s is below Va (129.6 m/s), so even 30 degrees is allowed, and each check takes
            // one off: 5 - 3 = 2.
            Assert.Equal(2, damageModel.VaAileronDamageTicker);
            Assert.True(Attached(aircraft, SE.WingRightAileron));
        }

        [Fact]
        public void EachVaCheckTearsOffItsOwnSurfaceAtTheLimit()
        {
            Aircraft1 aircraft = Flying(160f);
            DamageModel damageModel = new DamageModel();
            aircraft.AileronsDeflection = 30f;
            aircraft.ElevatorDeflection = -25f;
            aircraft.RudderDeflection = 30f;

            // All three deflections are over their limits at 160 m/s, and each check has its own
            // ticker. After 329 rounds every ticker is one short, so nothing has gone yet.
            for (int i = 0; i < 329; i++)
            {
                damageModel.CheckVaAileronDamage(aircraft);
                damageModel.CheckVaElevatorDamage(aircraft);
                damageModel.CheckVaRudderDamage(aircraft);
            }
            Assert.DoesNotContain(true, aircraft.DamagedStructurElements);

            damageModel.CheckVaAileronDamage(aircraft);

            // The 330th aileron check takes both ailerons and resets only the aileron ticker; the
            // elevator and rudder wait for their own 330th check.
            Assert.True(Detached(aircraft, SE.WingRightAileron));
            Assert.True(Detached(aircraft, SE.WingLeftAileron));
            Assert.False(((PhysicalLiftElement)Element(aircraft, SE.WingLeftAileronSection)).bCtrlSurface);
            Assert.True(Attached(aircraft, SE.Elevator));
            Assert.Equal(0, damageModel.VaAileronDamageTicker);

            damageModel.CheckVaElevatorDamage(aircraft);

            Assert.True(Detached(aircraft, SE.Elevator));
            Assert.False(((PhysicalLiftElement)Element(aircraft, SE.ElevatorRightTipSection)).bCtrlSurface);
            Assert.True(Attached(aircraft, SE.Rudder));

            damageModel.CheckVaRudderDamage(aircraft);

            Assert.True(Detached(aircraft, SE.Rudder));
            Assert.False(((PhysicalLiftElement)Element(aircraft, SE.RudderFuselageSection)).bCtrlSurface);
            // Right and left aileron, elevator and rudder: four separate structures.
            Assert.Equal(4, aircraft.PEStructureElements.Count);
            Assert.False(aircraft.fubar);
        }
    }
}
