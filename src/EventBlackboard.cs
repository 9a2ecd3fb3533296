/// <summary>
/// Shared data of one sequence run, held by its EventContext (nothing reads it yet).
/// </summary>
public class EventBlackboard
{
}
