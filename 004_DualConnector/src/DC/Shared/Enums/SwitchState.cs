/*
 * Two-way setting by declaration order: OFF is 0, ON is 1.
 */
namespace DC.Shared.Enums
{
    public enum SwitchState
    {
        OFF,
        ON
    }
}
