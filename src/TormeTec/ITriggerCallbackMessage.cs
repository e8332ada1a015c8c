/*
 * Lets an object supply a message text built for a given player.
 */
namespace TormeTec
{
    public interface ITriggerCallbackMessage
    {
        string GetMessage(PlayerController player);
    }
}
