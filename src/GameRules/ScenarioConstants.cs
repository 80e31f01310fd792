namespace GameRules
{
    public static class ScenarioConstants
    {
        public enum BattleModes { SINGLE_PLAYER }

        public enum Faction
        {
            FACTION_BLUE, FACTION_RED,
            Axis = FACTION_BLUE, Allied = FACTION_RED,
            AXIS = FACTION_BLUE, ALLIANCE = FACTION_RED,
            Faction1 = FACTION_BLUE, Faction2 = FACTION_RED,
            WESTERN = FACTION_BLUE, REBEL = FACTION_RED
        }

        // Auto: the faction's damaged units are resupplied at the start of impulsions 1 and 2.
        // Manual: the player resupplies through the replenishment panel.
        public enum ReplenishmentMode
        {
            REPLENISHMENT_MODE_AUTOMATIC_DURING_FIRST_TWO_IMPULSIONS,
            REPLENISHMENT_MODE_MANUAL,
            Auto = REPLENISHMENT_MODE_AUTOMATIC_DURING_FIRST_TWO_IMPULSIONS,
            Manual = REPLENISHMENT_MODE_MANUAL
        }

        public enum UnitType { Commander, Troop }
    }

    public static class ScenarioParameters
    {
        // Column TYPE of the unit table.
        public enum UnitType { INFANTRY, CHAR, SUPER_CHAR, ARTILLERY, NAVAL, AIR }
    }

    public enum BattleModes { BM_Tutorial, BM_Campaign, BM_SoloClassic }

    // The columns of a unit's row in Data/Parameters (column 0 is the unit's ExcelId). Faction is
    // the Faction value; EXPERIENCE 99 marks a veteran; SPECIAL is 1 for a special unit; MISSION
    // (air units only) holds their AirUnitMissionFlags.
    public enum UnitDataParameterId { FACTION = 1, ROLE, SPECIAL, TYPE, EXPERIENCE, ATTACK, DEFENCE, MOVEMENT, RANGE, WEIGHT, STRENGTH, SHOOT, DEATH, MISSION }

    public enum UnitDataRoleId { Troop, ComId }

    // A hex's supply, from the distance to the faction's nearest supply point (SupplyPoint at 0,
    // then one level less every two hexes).
    public enum SupplyLevel { NoSupply, VeryLow, Low, Medium, Ok, Attack, SupplyPoint }
}
