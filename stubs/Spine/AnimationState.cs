// Stands in for the Spine runtime's AnimationState, TrackEntry, Event and EventData: animations queued per track play out over the frames and report their completion.
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

		// Raised for events keyed in the skeleton data, which is not shipped.
		public event TrackEntryEventDelegate Event;
		readonly List<List<TrackEntry>> tracks = new List<List<TrackEntry>>();
		internal object owner;

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var track = Track(trackIndex);
			track.Clear();
			var entry = new TrackEntry(loop, 0);
			track.Add(entry);
			return entry;
		}

		// Queued after the track's last entry; a delay of zero or less counts from that entry's end.
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			var track = Track(trackIndex);
			if (track.Count == 0) return SetAnimation(trackIndex, animationName, loop);
			if (delay <= 0) delay += track[track.Count - 1].AnimationEnd;
			var entry = new TrackEntry(loop, delay);
			track.Add(entry);
			return entry;
		}

		// Moves every track on by delta seconds: a non-looping entry completes at its end, then the next queued entry starts after its delay.
		public void Update(float delta)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				var track = tracks[i];
				if (track.Count == 0) continue;
				var current = track[0];
				current.trackTime += delta;
				if (!current.loop && !current.completed && current.trackTime >= current.AnimationEnd)
				{
					current.completed = true;
					current.Complete?.Invoke(current);
				}
				if (track.Count > 1 && track[0] == current && current.trackTime >= track[1].delay) track.RemoveAt(0);
			}
		}

		List<TrackEntry> Track(int index)
		{
			while (tracks.Count <= index) tracks.Add(new List<TrackEntry>());
			return tracks[index];
		}
	}

	public class TrackEntry
	{
		internal readonly bool loop;
		internal readonly float delay;
		internal float trackTime;
		internal bool completed;

		internal TrackEntry(bool loop, float delay) { this.loop = loop; this.delay = delay; }

		public AnimationState.TrackEntryDelegate Complete;
		// An animation's duration lives in the skeleton data, which is not shipped: each one lasts no time.
		public float AnimationEnd => 0;
	}

	public class Event
	{
		public EventData Data { get; }
		public Event(EventData data) { Data = data; }
	}

	public class EventData
	{
		public string Name { get; }
		public EventData(string name) { Name = name; }
	}
}
