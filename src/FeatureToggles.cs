/*
 * Two read-only switches, computed on each access from the player's AB group and install version,
 * that are always opposite to each other. Either of the two listed test groups, or an install
 * version above 1.5.0, gives HasHull false and DontPauseInUpgradeMenu true.
 */
using aldetor.util;
using System;

namespace aldetor
{
    public class FeatureToggles
    {
        public static bool HasHull
        {
            get
            {
                var abGroup = GameContext.Instance.ABGroup;
                if (abGroup == "gameplay_v10_test" || abGroup == "gameplay_v10_test_zoom")
                {
                    return false;
                }
                Version installVersion = GameUtil.ParseVersion(GameContext.Instance.InstallVersion);
                // CompareTo > 0 means strictly newer, so an install version of exactly 1.5.0 still
                // has the hull.
                if (installVersion.CompareTo(GameUtil.ParseVersion("1.5.0")) > 0)
                {
                    return false;
                }
                return true;
            }
        }

        public static bool DontPauseInUpgradeMenu
        {
            get
            {
                var abGroup = GameContext.Instance.ABGroup;
                if (abGroup == "gameplay_v10_test" || abGroup == "gameplay_v10_test_zoom")
                {
                    return true;
                }
                Version installVersion = GameUtil.ParseVersion(GameContext.Instance.InstallVersion);
                if (installVersion.CompareTo(GameUtil.ParseVersion("1.5.0")) > 0)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
