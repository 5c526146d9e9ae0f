/*
 * Signature for handlers of session-update events raised by a session manager.
 */
namespace Brabefen.Cloud.Client
{
    public delegate void ClientSessionUpdateHandler(object source, ClientSessionUpdateArgs args);
}
