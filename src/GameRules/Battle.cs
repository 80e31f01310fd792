namespace GameRules.Entity
{
    public class Battle
    {
        public static Battle Current { get; set; }
        /// <summary>
        /// The battle part of an excel id, e.g. "WB002"; ToString returns it.
        /// </summary>
        public string ExcelId { get; set; }

        public override string ToString()
        {
            return ExcelId;
        }
    }
}
