// Stand-in for the Swrve SDK's in-app message types that the tree's Swrve interfaces name (SwrveMessage, SwrveMessageFormat, SwrveButton); the game shows no Swrve message, so they hold nothing.
namespace Swrve.Messaging
{
    public class SwrveMessage
    {
    }

    public class SwrveMessageFormat
    {
    }

    public class SwrveButton
    {
    }
}
