public class RestrictionManager
{
    private static RestrictionManager m_instance = null;

    public static RestrictionManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new RestrictionManager();
            }
            return m_instance;
        }
    }

    public bool m_restrictScenarioDuration;
    public int m_restrictedScenarioTurnDuration;
}
