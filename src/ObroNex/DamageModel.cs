using System;

namespace ObroNex
{
    // Placeholder API only; the real damage model is being written.
    public class DamageModel
    {
        public bool DamageModelActive = true;
        public bool test_ignoreSpeed = false;
        public Random Rand = new Random();
        public int VfeDamageTicker = 0;
        public int VaAileronDamageTicker = 0;
        public int VaElevatorDamageTicker = 0;
        public int VaRudderDamageTicker = 0;

        public void CalculateDamageStaticObstacle(Aircraft1 aircraft, Aircraft1.EStructureElements element, bool groundContact) { }
        public void CalculateDamageAircrafts(Aircraft1 aircraft, Aircraft1.EStructureElements element, Aircraft1 opponent, Aircraft1.EStructureElements opponentElement) { }
        public void CheckVfeDamage(Aircraft1 aircraft) { }
        public void CheckVaAileronDamage(Aircraft1 aircraft) { }
        public void CheckVaElevatorDamage(Aircraft1 aircraft) { }
        public void CheckVaRudderDamage(Aircraft1 aircraft) { }
    }
}
