/*
 * Ability lifecycle states: Available 0, Active 1, Cooldown 2.
 */
namespace aldetor.config {
    public enum AbilityState {
        Available = 0,
        Active = 1,
        Cooldown = 2,
    };
}
