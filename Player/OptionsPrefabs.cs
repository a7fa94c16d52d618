// The options and help panel of the game menu (GameMenuScreen): FAQ, support and settings; the options screen with
// its toggles, volume sliders, music tracks, language, Facebook, Google Play and team/privacy/terms panels; the language picker and the
// team screen. Its title comes from the loca data (Config/Loca/Options) in the chosen language.
using System.Collections.Generic;
using aldetor.config;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class OptionsPrefabs
    {
        public static void Register()
        {
            GameMenuAldetorUI aldetor = Build.Wire(Build.Ui<GameMenuAldetorUI>("GameMenuAldetorUI", Build.Screen<GameMenuScreen>()));
            aldetor.SettingsScreen = Build.Screen<OptionsScreen>();

            OptionsScreen options = Build.Screen<OptionsScreen>();
            LocalizableText title = Build.Ui<LocalizableText>("Title", options);
            title.isPreDefined = true;
            title.PreDefinedId = "loca-options";
            foreach (MusicTrackConfig track in Resources.LoadAll<MusicTrackConfig>("Config/Music"))
            {
                options.MusicTracks.Config.Add(new MusicTrackSelection.TrackEntry { Button = Build.Ui<Button>(track.name + "Track", options.MusicTracks), Music = track });
            }
            OptionsLanguageUI language = Build.Wire(Build.Ui<OptionsLanguageUI>("OptionsLanguageUI", options));
            language.LanguageSelection = Build.Screen<LanguageSelectionScreen>();
            OptionsTeamUI team = Build.Wire(Build.Ui<OptionsTeamUI>("OptionsTeamUI", options));
            team.TeamScreen = Build.Screen<TeamScreen>();
            OptionsFacebookUI facebook = Build.Wire(Build.Ui<OptionsFacebookUI>("OptionsFacebookUI", options));
            OptionsGoogleUI google = Build.Wire(Build.Ui<OptionsGoogleUI>("OptionsGoogleUI", options));
            options.SubUI = new List<MenuSubUI> { language, team, facebook, google };
            Build.Add<ZendeskButton>(Build.Wire(Build.Ui<TutorialAwareButton>("HelpCenterButton", options)).gameObject).URL = "https://help.studio.example/hc";
        }
    }
}
