/// <summary>
/// Technology with no behavior beyond the base research progression.
/// </summary>
public class TechDefensive : Technology
{
}
