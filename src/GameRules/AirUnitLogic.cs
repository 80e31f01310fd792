using System;

namespace GameRules
{
    [Flags]
    public enum AirUnitMissionFlags { Air_Sol = 1, Air_Sol_Bags = 2 }

    public class AirUnitData
    {
        public string ExcelId { get; set; }
    }

    public class AirUnitLogic
    {
        public AirUnitData AirUnitData { get; set; }
        public bool Selected { get; set; }
    }
}
