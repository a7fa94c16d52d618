/*
 * Tracking event kinds, numbered 0 to 11. SessionStart_v2 is a separate value, 11, alongside
 * SessionStart at 1.
 */
namespace aldetor.tracking {
    public enum UBEventType {
        Unknown = 0,
        SessionStart = 1,
        SessionEnd = 2,
        UIClick = 3,
        Tap = 4,
        ShowScreen = 5,
        HideScreen = 6,
        TutorialEvent = 7,
        BossCompleted = 8,
        BossFailed = 9,
        FPS = 10,
        SessionStart_v2=11
    };
}
