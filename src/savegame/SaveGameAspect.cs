/*
 * Save game sections, numbered 0 to 4 from Version to Settings.
 */
namespace aldetor.savegame {
    public enum SaveGameAspect
    {
        Version = 0,
        Currencies = 1,
        Ship = 2,
        Tutorial = 3,
		Settings = 4
    }
}
