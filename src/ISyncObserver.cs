/// <summary>
/// Declares no members, so implementing it adds nothing a caller can use.
/// </summary>
public interface ISyncObserver
{
}
