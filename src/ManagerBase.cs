/// <summary>
/// A subclass of MonoBase that adds no members of its own.
/// </summary>
public class ManagerBase : MonoBase
{
}
