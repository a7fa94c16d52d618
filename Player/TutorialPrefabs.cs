// The tutorial of a first start: a tutorial command group (CommandGroupHelper keeps the groups of type Tutorial, and
// TutorialManager starts the first whose conditions hold) and its popup. The group runs while its key is not set: a
// popup to tap away while the buttons are blocked, then the HUD's upgrade button (tutorial id UPGRADE_BUTTON) is
// highlighted and the only one that works until it is tapped; the key is set at the end, so a finished tutorial does
// not come again. The tutorial events go to the user behaviour tracker and Facebook (TrackEventCmd).
using aldetor;
using aldetor.conditions;
using aldetor.statemachine;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class TutorialPrefabs
    {
        public static void Register()
        {
            WeakPrefetchableReference popup = Build.ScreenRef<TutorialPopup>("TutorialWelcomePopup");
            Build.Ui<Text>("Message", Build.Screen<TutorialPopup>("TutorialWelcomePopup")).text = "Welcome, pilot! Upgrade your ship to beat the bosses.";

            CommandGroup group = Build.Prefab<CommandGroup>("TutorialWelcome");
            group.Type = CommandGroup.CommandGroupType.Tutorial;
            group.Conditions.Conditions.Add(new TutorialCondition { Key = "TUT_WELCOME", BoolComp = GameConditionBooleanComparator.isFalse });
            StateCmdList steps = Build.Obj<StateMachine>("StateMachine", group).CommandList;
            steps.Commands.Add(new TrackEventCmd { EventType = TrackEventCmd.TrackEventType.Tutorial, EventData = "welcome_start" });
            steps.Commands.Add(new BlockButtonsCmd());
            steps.Commands.Add(new TutorialPopupCmd { ActionType = TutorialPopupCmd.TutorialPopupActionType.Push, Wait = true, PopupReference = popup });
            steps.Commands.Add(new HighlightUICmd { ButtonName = "UPGRADE_BUTTON", Highlight = true, DisableOnClick = true });
            steps.Commands.Add(new WaitForButtonCmd { ButtonId = "UPGRADE_BUTTON" });
            steps.Commands.Add(new UnblockButtonsCmd());
            steps.Commands.Add(new SetTutorialCmd { Key = "TUT_WELCOME", DataType = SetTutorialCmd.TutorialDataType.Bool, BoolVal = true });
            steps.Commands.Add(new TrackEventCmd { EventType = TrackEventCmd.TrackEventType.Tutorial, EventData = "welcome_done" });
            Resources.Register("CommandGroups/TutorialWelcome", group);
        }

        // The HUD's upgrade button as the tutorial names it, with the pulsing highlight that the tutorial switches on.
        public static void UpgradeButton(TutorialAwareButton button)
        {
            button.TutorialId = "UPGRADE_BUTTON";
            PulsingHighlight highlight = Build.Ui<PulsingHighlight>("Highlight", button);
            highlight.Duration = 1;
            button.HighlightObject = highlight;
        }
    }
}
