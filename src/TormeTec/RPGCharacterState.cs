/*
 * Five character states with implicit values 0 to 4; DEFAULT is 0.
 */
namespace TormeTec
{
    public enum RPGCharacterState
    {
        DEFAULT,
        BLOCKING,
        STRAFING,
        CLIMBING,
        SWIMMING,
    }
}
