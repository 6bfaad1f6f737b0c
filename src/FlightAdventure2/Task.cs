namespace FlightAdventure2
{
    /// <summary>
    /// A piece of background work (a TaskFunction); a TaskComplete handler is told which task
    /// ended and with what error.
    /// </summary>
    public class Task
    {
    }
}
