/*
 * Numbers each kind of state machine command, the value that IStateCmd.Type reports.
 */
namespace aldetor.statemachine {
    /// <summary>
    /// Values start at 1 and run without gaps to 36 (GrayOut). No member is 0, so
    /// default(StateCmdType) is an unnamed value. A new member that skips the next free number
    /// would break that run.
    /// </summary>
    public enum StateCmdType
    {
        Wait = 1,
        MoveOnSpline = 2,
        Spawn = 3,
        TweenTo = 4,
        TutorialPopup = 5,
        ChangeGameState = 6,
        HighlightObject = 7,
        PlayerAction = 8,
        SetTutorial = 9,
        HighlightUI = 10,
        ActivateUI = 11,
        BlockButtons = 12,
        UnblockButtons = 13,
        TriggerGroup = 14,
        WaitForButton = 15,
        WaitForCondition = 16,
        TrackEvent = 17,
        Label = 18,
        Jump = 19,
        AssignAbility = 20,
        TriggerAnimator = 21,
        LaunchProjectile = 22,
        SpawnSubCommandGroup = 23,
        WaitForSubCommandGroup = 24,
        BossAction = 25,
        WaitForBossCondition = 26,
        LaserBeam = 27,
        ContextVariable = 28,
        SelfDestruct = 29,
        Signal = 30,
        WaitForSignal = 31,
        Wallet = 32,
        Camera = 33,
        Notification = 34,
        WaitForNextFrame = 35,
        GrayOut = 36
    }
}
