/// <summary>
/// A marker interface with no members, so implementing it requires nothing.
/// </summary>
public interface ITapCWrapper
{
}
