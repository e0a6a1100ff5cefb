/// <summary>
/// Subclasses MapUI without adding or overriding any members.
/// </summary>
public class CookyMapUI : MapUI
{
    
}
