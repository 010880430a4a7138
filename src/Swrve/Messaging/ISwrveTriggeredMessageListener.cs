/*
 * Receives a triggered in-app message and can dismiss the one currently shown.
 */
namespace Swrve.Messaging
{
    public interface ISwrveTriggeredMessageListener
    {
        void OnMessageTriggered(SwrveMessage message);

        void DismissCurrentMessage();
    }
}
