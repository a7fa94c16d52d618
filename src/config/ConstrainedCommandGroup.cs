/*
 * Command groups switched on or off by a constraint: an event, a UTC or local time window, or
 * nothing.
 */
using System.Collections.Generic;
using aldetor.statemachine;
using UnityEngine;

namespace aldetor.config {

    [System.Serializable]
    public class ConstrainedCommandGroup {
        public enum ConstrainType {
            None,
            Timed_UTC,
            Timed_Local,
            Off,
            Event
        }

        public ConstrainType Constraint;
        public CFDateTime From;
        public CFDateTime To;
        public EventConfig Event;
        public List<CommandGroup> Groups;

        /// <summary>
        /// None and Off both disable the groups. Event defers to the event's IsActive and is off
        /// when no event is set. Timed windows exclude both ends, so now must lie strictly between
        /// From and To.
        /// </summary>
        public bool IsEnabled() {
            if(Constraint == ConstrainType.Event) {
                if(Event != null) {
                    return Event.IsActive;
                }
                return false;
            }
            if(Constraint == ConstrainType.None || Constraint == ConstrainType.Off) {
                return false;
            }
            var now = System.DateTime.UtcNow;
            if(Constraint == ConstrainType.Timed_Local) {
                now = System.DateTime.Now;
            }
            if(now.CompareTo(From.GetDateTime()) > 0 && now.CompareTo(To.GetDateTime()) < 0) {
                return true;
            }
            return false;
        }
    }
}
