using System.Collections.Generic;

namespace GameRules
{
    /// <summary>
    /// Total time of each named CPU chrono.
    /// </summary>
    public class WBProfilerManager
    {
        private static WBProfilerManager m_instance;

        public static WBProfilerManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new WBProfilerManager();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Maps a chrono name to its total. Reading an absent key throws, so writers must add each
        /// key first.
        /// </summary>
        public Dictionary<string, long> CpuProfilerResultTotalTimeList = new Dictionary<string, long>();
    }
}
