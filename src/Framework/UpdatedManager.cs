/// <summary>
/// Declares no members, so implementers have nothing to provide.
/// </summary>
public interface UpdatedManager
{
}
