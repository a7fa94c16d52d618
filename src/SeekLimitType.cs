/*
 * How a seek is limited: not at all, by time, or by range.
 */
using System;
using UnityEngine;

namespace aldetor {
    public enum SeekLimitType {
        None = 0,
        Time = 1,
        Range = 2
    }
}
