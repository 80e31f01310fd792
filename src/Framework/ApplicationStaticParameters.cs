/// <summary>
/// Build switches.
/// </summary>
public static class ApplicationStaticParameters
{
    public static bool DEBUG_RANDOM_NETWORK;
    public static bool FINAL_VERSION;
}
