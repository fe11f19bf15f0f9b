// Stands in for NGUI's EventDelegate: a callback kept in a list and run by Execute.
using System.Collections.Generic;

public class EventDelegate {
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call) {
		mCallback = call;
	}

	public void Execute() {
		if (mCallback != null) mCallback();
	}

	/// Replaces whatever the list held with this one callback.
	public static EventDelegate Set(List<EventDelegate> list, Callback callback) {
		if (list == null) return null;
		list.Clear();
		return Add(list, callback);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) {
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	/// Runs every callback of the list; callbacks may change the list meanwhile.
	public static void Execute(List<EventDelegate> list) {
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray()) del.Execute();
	}
}
