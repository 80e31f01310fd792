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

        public enum ReplenishmentMode
        {
            REPLENISHMENT_MODE_AUTOMATIC_DURING_FIRST_TWO_IMPULSIONS,
            Auto = REPLENISHMENT_MODE_AUTOMATIC_DURING_FIRST_TWO_IMPULSIONS
        }

        public enum UnitType { Commander }
    }

    public static class ScenarioParameters
    {
        public enum UnitType { SUPER_CHAR }
    }

    public enum BattleModes { BM_Tutorial, BM_Campaign, BM_SoloClassic }

    public enum UnitDataParameterId { ROLE }

    public enum UnitDataRoleId { ComId }
}
