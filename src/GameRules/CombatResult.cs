using System;
using System.Collections.Generic;

namespace GameRules
{
    // A target stack's fate in a combat: it falls back unhurt (RUN) or hurt (HURT; a hurt stack
    // that holds stays on its hex), is destroyed (DEATH) or, with no way back, surrenders.
    public enum RetreatResult { RETREAT_DEATH, RETREAT_HURT, RETREAT_RUN, RETREAT_SURRENDER }

    // The orientation is the one the stack ends with: a retreating stack backs away facing the
    // attacker.
    public class RetreatResultAnimation
    {
        public MapOrientation m_destinationOrientation;
        public RetreatResult m_retreatAction;
    }

    public class CombatLosses
    {
        public bool hasAmbushOccured;
    }

    /// <summary>
    /// A combat, resolved when built on the target's ScenarioLogic. Attack: the selected units of
    /// the attacker and of the supporting stacks that have a selection, each worth its attack times
    /// its strength left over its full strength, then the air units' attack. Defence: the target's
    /// units alike, times 1 + terrain defence / 4, times 1.25 when it stands higher than the main
    /// attacker. A stack counts half below Medium supply and 1.25 times with a commander; a ground
    /// attack from the target's flank counts 1.5 times, from its rear twice (front: the facing and
    /// the two sides beside it). The odds (attack / defence) give a column (below 1/2, 1, 3/2, 2,
    /// 3, and above), the score is twice the column plus a die (1-6): the attacker takes 2 hits up
    /// to 4, 1 up to 7; the target (score - 8) / 2 hits and, from 9 and in a ground attack,
    /// retreats one hex away from the main attacker. Hits go one by one to the unit with the most
    /// strength left; a unit with none left is lost. Only units next to the target take hits on
    /// the attacking side. Before that: on cover terrain (defence above 0) a ground attack may run
    /// into an ambush (a draw of 1 in 3) that hits the attacker once; air units over a target with
    /// artillery meet anti-air fire (DCA) that drives each off with a draw of 1 in 3.
    /// Every unit taking part is activated (one activation point each if it was not yet) and has
    /// no movement left; each air unit flies once an impulsion. The attackers end facing the target
    /// and, in a ground attack, the target faces the main attacker.
    /// Until ScenarioLogic.RetreatEndLogic, a target listed in m_retreatDisplayResult is off the
    /// map: its hex is free and its CurrentOccupiedHexagon is where it ends (its own hex when it
    /// holds, dies or surrenders); dead or surrendering units are still in it.
    /// </summary>
    public class CombatResult
    {
        public MapCoordinate Coordinate { get; set; }
        public bool DCA { get; set; }
        public float Attack { get; private set; }
        public float Defence { get; private set; }
        public int Die { get; private set; }
        public int AttackerHits { get; private set; }
        public int DefenderHits { get; private set; }
        // The target's fate, or null when it held unhurt.
        public RetreatResultAnimation Retreat { get; private set; }

        // A bombing: artillery and air units fire at the target; it takes hits, never retreats.
        // playerCombat (the player's own combat, else a planned or replayed one) changes nothing.
        public CombatResult(StackLogic target, List<StackLogic> attackers, List<AirUnitLogic> airUnits, bool playerCombat, MapCoordinate targetPos)
        {
            Resolve(null, target, attackers, airUnits, targetPos);
        }

        public CombatResult(StackLogic attacker, StackLogic target, List<StackLogic> supporting, List<AirUnitLogic> airUnits, bool playerCombat, MapCoordinate targetPos)
        {
            Resolve(attacker, target, supporting, airUnits, targetPos);
        }

        // The odds the attack would have, without ambush or anti-air fire.
        public static float GetOdds(StackLogic attacker, StackLogic target, List<StackLogic> supporting, List<AirUnitLogic> airUnits)
        {
            return GetAttack(attacker, target, Participants(attacker, supporting), airUnits) / GetDefence(attacker, target);
        }

        private static List<StackLogic> Participants(StackLogic attacker, List<StackLogic> supporting)
        {
            List<StackLogic> stacks = supporting.FindAll(delegate(StackLogic stack) { return stack.SelectedUnits.Count > 0; });
            if (attacker != null)
            {
                stacks.Insert(0, attacker);
            }
            return stacks;
        }

        private static float Value(StackLogic stack, List<UnitData> units, bool attack)
        {
            float value = 0f;
            foreach (UnitData unit in units)
            {
                value += (attack ? stack.GetUnitNormalAttack(unit) : stack.GetUnitDefence(unit)) * (float)stack.GetUnitStrength(unit) / stack.GetUnitMaxStrength(unit);
            }
            if (stack.GetStackSupplyLevel() < SupplyLevel.Medium)
            {
                value /= 2f;
            }
            return stack.Units.Exists(stack.IsUnitCommander) ? value * 1.25f : value;
        }

        private static float GetAttack(StackLogic attacker, StackLogic target, List<StackLogic> stacks, List<AirUnitLogic> airUnits)
        {
            float attack = 0f;
            foreach (StackLogic stack in stacks)
            {
                int turn = Math.Abs((int)target.GetAttackOrientationByLine(stack.GetCoordinates()) - (int)target.GetOrientation());
                turn = Math.Min(turn, (int)MapOrientation.Num - turn);
                attack += Value(stack, stack.SelectedUnits, true) * (attacker == null || turn < 2 ? 1f : (turn == 2 ? 1.5f : 2f));
            }
            foreach (AirUnitLogic air in airUnits)
            {
                attack += target.ScenarioLogic.ParametersData.GetParameterInt(air.AirUnitData.ExcelId, (int)UnitDataParameterId.ATTACK);
            }
            return attack;
        }

        private static float GetDefence(StackLogic attacker, StackLogic target)
        {
            HexagonLogic hex = target.CurrentOccupiedHexagon;
            float defence = Value(target, target.Units, false) * (1f + hex.Terrain.Defence / 4f);
            return attacker != null && hex.m_elevation > attacker.CurrentOccupiedHexagon.m_elevation ? defence * 1.25f : defence;
        }

        // Takes the hits one by one, each on the unit with the most strength left (the lowest id
        // on a tie); returns the units left with none.
        private static List<UnitData> Hit(StackLogic stack, List<UnitData> units, int hits)
        {
            for (int i = 0; i < hits; i++)
            {
                UnitData strongest = null;
                foreach (UnitData unit in units)
                {
                    int strength = stack.GetUnitStrength(unit);
                    if (strength > 0 && (strongest == null || strength > stack.GetUnitStrength(strongest)
                        || (strength == stack.GetUnitStrength(strongest) && string.CompareOrdinal(unit.ExcelId, strongest.ExcelId) < 0)))
                    {
                        strongest = unit;
                    }
                }
                if (strongest != null)
                {
                    strongest.Hits++;
                }
            }
            return units.FindAll(delegate(UnitData unit) { return stack.GetUnitStrength(unit) <= 0; });
        }

        // Where the stack falls back from an attack from the coordinate: the first neighbour
        // farther from it that the stack may enter and end on, outside the enemy's zones of
        // control unless a friendly stack holds it; null when there is none.
        private static HexagonLogic RetreatHex(StackLogic stack, MapCoordinate from)
        {
            HexagonLogic hex = stack.CurrentOccupiedHexagon;
            foreach (HexagonLogic neighbour in hex.Neighbours)
            {
                if (neighbour.m_gridCoordinates.DistanceTo(from) > hex.m_gridCoordinates.DistanceTo(from) && neighbour.Terrain.IsWater == stack.IsStackNaval()
                    && (neighbour.StackLogic == null ? neighbour.GetZocType(stack.GetStackFaction()) == ZocType.NONE : stack.CanEndOn(neighbour)))
                {
                    return neighbour;
                }
            }
            return null;
        }

        private void Resolve(StackLogic attacker, StackLogic target, List<StackLogic> supporting, List<AirUnitLogic> airUnits, MapCoordinate targetPos)
        {
            ScenarioLogic logic = target.ScenarioLogic;
            HexagonLogic hex = target.CurrentOccupiedHexagon;
            List<StackLogic> stacks = Participants(attacker, supporting);
            List<AirUnitLogic> air = logic.GetAndSelectAirUnitsFromList(airUnits);
            Coordinate = targetPos;
            logic.m_combatLosses = new CombatLosses();
            logic.m_retreatDisplayResult.Clear();
            logic.m_pursuitList = new List<UnitData>();
            logic.m_pursuitStack = null;
            logic.m_pursuitHex = null;
            logic.CombatStacks = new List<StackLogic>(stacks);
            logic.CombatStacks.Add(target);
            if (!logic.HexagonAttacked.ContainsKey(hex))
            {
                logic.HexagonAttacked.Add(hex, targetPos.m_y * logic.LogicMap.m_mapWidth + targetPos.m_x);
            }
            target.SelectAllUnits();

            List<UnitData> exposed = new List<UnitData>();
            foreach (StackLogic stack in stacks)
            {
                foreach (UnitData unit in stack.SelectedUnits)
                {
                    logic.ActivateUnit(unit);
                    unit.m_unitImpulsionData.MovementUsed = stack.GetUnitBaseMovement(unit);
                    if (attacker != null && stack.GetCoordinates().DistanceTo(targetPos) <= 1)
                    {
                        exposed.Add(unit);
                    }
                }
            }
            foreach (AirUnitLogic unit in air)
            {
                logic.ScenarioDatas.AirUnitsList.Find(delegate(UnitData data) { return data.ExcelId == unit.AirUnitData.ExcelId; }).m_unitImpulsionData.Activated = true;
            }

            DCA = air.Count > 0 && target.Units.Exists(target.IsUnitArtillery);
            if (DCA)
            {
                air = air.FindAll(delegate(AirUnitLogic unit) { return logic.GetRandom(3, "anti-air on " + unit.AirUnitData.ExcelId) > 0; });
            }
            if (exposed.Count > 0 && hex.Terrain.Defence > 0 && logic.GetRandom(3, "ambush") == 0)
            {
                logic.m_combatLosses.hasAmbushOccured = true;
                AttackerHits = 1;
                Hit(target, exposed, 1);
            }

            Attack = GetAttack(attacker, target, stacks, air);
            Defence = GetDefence(attacker, target);
            int column = 0;
            foreach (float step in new float[] { 0.5f, 1f, 1.5f, 2f, 3f })
            {
                column += Attack >= step * Defence ? 1 : 0;
            }
            Die = logic.GetRandom(6, "combat at " + targetPos.PrintString()) + 1;
            int score = 2 * column + Die;
            int attackerHits = attacker == null || score > 7 ? 0 : (score > 4 ? 1 : 2);
            AttackerHits += attackerHits;
            DefenderHits = Math.Max(0, (score - 8) / 2);

            List<UnitData> dead = Hit(target, exposed, attackerHits);
            foreach (StackLogic stack in stacks)
            {
                logic.LoseUnits(stack, stack.Units.FindAll(dead.Contains));
            }
            foreach (StackLogic stack in stacks)
            {
                stack.SetOrientation(stack.GetAttackOrientationByLine(targetPos));
            }

            dead = Hit(target, target.Units, DefenderHits);
            MapCoordinate from = attacker == null ? null : attacker.GetCoordinates();
            if (from != null)
            {
                target.SetOrientation(target.GetAttackOrientationByLine(from));
            }
            HexagonLogic destination = hex;
            RetreatResultAnimation retreat = new RetreatResultAnimation();
            retreat.m_destinationOrientation = target.GetOrientation();
            if (dead.Count == target.Units.Count)
            {
                retreat.m_retreatAction = RetreatResult.RETREAT_DEATH;
            }
            else
            {
                logic.LoseUnits(target, dead);
                destination = from != null && score >= 9 ? RetreatHex(target, from) : hex;
                retreat.m_retreatAction = destination == null ? RetreatResult.RETREAT_SURRENDER : (DefenderHits > 0 ? RetreatResult.RETREAT_HURT : RetreatResult.RETREAT_RUN);
                if (destination == null)
                {
                    destination = hex;
                }
                else if (destination != hex)
                {
                    retreat.m_destinationOrientation = destination.GetOrientationByHexagonFacing(from);
                }
                else if (DefenderHits == 0)
                {
                    return;
                }
            }
            Retreat = retreat;
            logic.m_retreatDisplayResult.Add(new KeyValuePair<StackLogic, RetreatResultAnimation>(target, retreat));
            hex.StackLogic = null;
            target.CurrentOccupiedHexagon = destination;

            if ((destination != hex || retreat.m_retreatAction == RetreatResult.RETREAT_DEATH || retreat.m_retreatAction == RetreatResult.RETREAT_SURRENDER)
                && from != null && attacker.SelectedUnits.Count > 0 && from.DistanceTo(targetPos) == 1 && hex.Terrain.IsWater == attacker.IsStackNaval())
            {
                logic.m_pursuitList = new List<UnitData>(attacker.SelectedUnits);
                logic.m_pursuitStack = attacker;
                logic.m_pursuitHex = hex;
            }
        }
    }
}
