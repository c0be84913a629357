/// <summary>
/// A struct with no fields or members, so every value is alike.
/// </summary>
public struct JobStatus
{
}
