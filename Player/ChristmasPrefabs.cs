// What the Christmas event (Config/Events/Christmas) names by path beside its banners: its gift box, the boss chain with a
// row for each boss, the chest screen and the EP screen. The friend list, warnings and reward FX are the other events'.
using aldetor;
using aldetor.ui;
using UnityEngine;

namespace Player
{
    public static class ChristmasPrefabs
    {
        public static void Register()
        {
            Resources.Register("Events/ChristmasBox3D", DataPrefabs.box3D("ChristmasBox3D"));

            Build.ScreenRef<ChristmasEventBossScreen>();
            ChristmasEventBossScreen bosses = Build.Screen<ChristmasEventBossScreen>();
            bosses.ResetWarning = Build.Screen<YesNoWarningOverlay>();
            bosses.NotEnoughEnergy = Build.Screen<NotEnoughEnergyOverlay>();
            bosses.RefillCrystals = 20;
            bosses.RefillEnergy = 10;
            bosses.FriendsScreen = Build.Screen<ChristmasEventBossFriendListScreen>();
            DataPrefabs.template(bosses.EnergyCount, "##1##/##2##");
            DataPrefabs.template(bosses.ResetTimer, "Reset in ##1##");
            bosses.ResetText.text = "Reset progress";
            ChristmasEventBossEntryUI row = Build.UiPrefab<ChristmasEventBossEntryUI>("ChristmasBossEntry");
            DataPrefabs.template(row.EntryNr, "##1##");
            bosses.MissionEntry = row.GetComponent<Prefetchable>();

            Build.ScreenRef<ChristmasEventScreen>();
            Build.Screen<ChristmasEventScreen>().MultiRewardFX = Build.Screen<MultiRewardFX>();

            Build.ScreenRef<ChristmasEventEPScreen>();
            ChristmasEventEPScreen ep = Build.Screen<ChristmasEventEPScreen>();
            ep.MaxXPCircle = 1;
            DataPrefabs.template(ep.XPText, "EP: ##1##/##2##");
            DataPrefabs.template(ep.RewardAmount, "Reward: ##1##");
        }
    }
}
