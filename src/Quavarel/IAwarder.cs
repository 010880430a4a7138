namespace Quavarel
{
    /// <summary>
    /// Gives rewards to the player.
    /// </summary>
    public interface IAwarder
    {
        /// <summary>Gives the reward; returns false if it could not be given.</summary>
        bool Award(IAwardable reward, int flags = 0);
    }
}
