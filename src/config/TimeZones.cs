/*
 * Declares two enums, TimeZones and TimingType, each with Local 0 and UTC 1.
 */
using UnityEngine;

namespace aldetor.config {
    public enum TimeZones {
        Local = 0,
        UTC = 1
    }

    public enum TimingType {
        Local = 0,
        UTC = 1
    };
}
