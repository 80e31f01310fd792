using System;
using System.Collections.Generic;

namespace GameRules
{
    /// <summary>
    /// A parameter table: one row a line, ';'-separated, keyed by its first column. The ambient
    /// musics of a battle are the row "&lt;battle&gt;_MUSICS"; a unit's row holds its values in the
    /// columns of UnitDataParameterId.
    /// </summary>
    public class ParametersData
    {
        private Dictionary<string, string[]> m_rows = new Dictionary<string, string[]>();

        public ParametersData(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                if (line != string.Empty)
                {
                    string[] separatedLine = line.Split(';');
                    m_rows[separatedLine[0]] = separatedLine;
                }
            }
        }

        public List<string> GetAmbiantMusicsList(string battleName)
        {
            List<string> musics = new List<string>(m_rows[battleName + "_MUSICS"]);
            musics.RemoveAt(0);
            return musics;
        }

        public int GetParameterInt(string excelId, int parameterId)
        {
            return int.Parse(m_rows[excelId][parameterId]);
        }
    }
}
