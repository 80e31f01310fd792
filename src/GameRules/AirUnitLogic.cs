using System;

namespace GameRules
{
    [Flags]
    public enum AirUnitMissionFlags { Air_Sol = 1, Air_Sol_Bags = 2 }

    // An air unit of the scenario (its row AIR: id and base hex); its values are its row of
    // Data/Parameters.
    public class AirUnitData
    {
        public string ExcelId { get; set; }
        public MapCoordinate Base;
    }

    public class AirUnitLogic
    {
        public AirUnitData AirUnitData { get; set; }
        public bool Selected { get; set; }
    }
}
