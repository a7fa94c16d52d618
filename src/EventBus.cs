/*
 * Type-keyed publish/subscribe hub that also remembers the last event sent for each type, so late
 * listeners can fetch it with GetLastEvent. Handlers and stored events are keyed by the static
 * type argument T, not by the event's runtime type.
 */
using System;
using System.Collections.Generic;

namespace aldetor {
public class EventBus {

	public delegate void EventBusHandler<in T>(T _event);

	static EventBus instance;

	Dictionary<Type, List<object>> handlers = new Dictionary<Type, List<object>>();
	Dictionary<Type, object> lastEvents = new Dictionary<Type, object>();
	/// <summary>
	/// Nesting depth of Send calls; while it is above 0, Unregister nulls slots instead of
	/// shrinking lists that are being iterated.
	/// </summary>
	int sending;

	private EventBus() { }

	public static EventBus Instance {
		get {
			if (instance == null) {
				instance = new EventBus();
			}
			return instance;
		}
	}
	public void Send<T>(T _event) {
		if (lastEvents.ContainsKey(typeof(T))) {
			lastEvents[typeof(T)] = _event;
		} else {
			lastEvents.Add(typeof(T), _event);
		}

		if (handlers.ContainsKey(typeof(T))) {
			List<object> ls = handlers[typeof(T)];

			sending++;
			try {
			// Count is re-read on each pass, so handlers registered during a send are called in
			// that same send.
			for (int i = 0; i < ls.Count; i++) {
				EventBusHandler<T> handler = ls[i] as EventBusHandler<T>;
				if(handler != null) {
					handler.Invoke(_event);
                }
            }
			} finally {
				sending--;
				// Only the outermost send purges nulled slots, across every type's list.
				if (sending == 0) {
					foreach (List<object> l in handlers.Values) {
						l.RemoveAll(h => h == null);
					}
				}
			}

        }
    }

	public T GetLastEvent<T>() where T : class {
		if (lastEvents.ContainsKey(typeof(T))) {
			return lastEvents[typeof(T)] as T;
		}
		return null;
	}

	public void ClearLastEvent<T>() {
		if (lastEvents.ContainsKey(typeof(T))) {
			lastEvents.Remove(typeof(T));
		}
	}

	public void ClearLastEvents() {
		lastEvents.Clear();
	}

	/// <summary>
	/// Duplicates are not checked, so a handler registered twice is called twice.
	/// </summary>
	public void Register<T>(EventBusHandler<T> _handler) {

		if (!handlers.ContainsKey(typeof(T))) {
			handlers.Add(typeof(T), new List<object>());
		}

		handlers[typeof(T)].Add(_handler);
		
	}

	public void Unregister<T>(EventBusHandler<T> _handler) {
		if (handlers.ContainsKey(typeof(T))) {
			int idx = handlers[typeof(T)].IndexOf(_handler);
			if (sending > 0 && idx >= 0) {
				handlers[typeof(T)][idx] = null;
			} else {
			handlers[typeof(T)].Remove(_handler);
			}
		}
	}

}

}
