/*
 * Receives server session connect and disconnect notifications and incoming messages.
 */
namespace EFEM.RT
{
    public interface IServerCallback
    {
        void OnConnected(string sessionId);

        void OnDisconnected(string sessionId);

        void OnReceived(string msg);
    }
}
