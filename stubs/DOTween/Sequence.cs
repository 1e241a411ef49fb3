// Stand-in for DOTween's Sequence, written from this project's calls.
using System.Collections.Generic;

namespace DG.Tweening
{
	/// <summary>
	/// A tween made of other tweens and callbacks placed on its own timeline. Its duration is the end of
	/// its last child (or interval). Children run at their positions as the sequence moves forward.
	/// </summary>
	public sealed class Sequence : Tween
	{
		private sealed class Item
		{
			public float time;
			public Tween tween;
			public TweenCallback callback;
			public int order;
		}

		private readonly List<Item> items = new List<Item>();
		private List<Item> sorted;
		private float lastStart;
		private int nextOrder;
		// The local time last shown in the current loop; below zero when the loop has not begun.
		private float lastLocal = -1f;

		internal Sequence()
		{
			duration = 0f;
			ease = Ease.Linear;
		}

		public Sequence Append(Tween t)
		{
			return Insert(duration, t);
		}

		public Sequence Join(Tween t)
		{
			return Insert(lastStart, t);
		}

		public Sequence Prepend(Tween t)
		{
			if (!CanAdd(t))
			{
				return this;
			}
			Shift(t.SpanInParent);
			return Insert(0f, t);
		}

		public Sequence Insert(float atPosition, Tween t)
		{
			if (!CanAdd(t))
			{
				return this;
			}
			if (atPosition < 0f) atPosition = 0f;
			TweenManager.Remove(t);
			t.parent = this;
			if (t.loops < 0)
			{
				// A tween inside a sequence cannot loop forever: it runs its loop once.
				t.loops = 1;
			}
			t.playing = true;
			Add(new Item { time = atPosition, tween = t });
			lastStart = atPosition;
			float end = atPosition + t.SpanInParent;
			if (end > duration)
			{
				duration = end;
			}
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			return InsertCallback(duration, callback);
		}

		public Sequence PrependCallback(TweenCallback callback)
		{
			return InsertCallback(0f, callback);
		}

		public Sequence InsertCallback(float atPosition, TweenCallback callback)
		{
			if (!CanEdit() || callback == null)
			{
				return this;
			}
			if (atPosition < 0f) atPosition = 0f;
			Add(new Item { time = atPosition, callback = callback });
			if (atPosition > duration)
			{
				duration = atPosition;
			}
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			if (CanEdit() && interval > 0f)
			{
				duration += interval;
			}
			return this;
		}

		public Sequence PrependInterval(float interval)
		{
			if (CanEdit() && interval > 0f)
			{
				Shift(interval);
			}
			return this;
		}

		private bool CanEdit()
		{
			// Like DOTween, a sequence is built before it starts; later additions are ignored.
			return active && !started;
		}

		private bool CanAdd(Tween t)
		{
			return CanEdit() && t != null && t != this && t.active && t.parent == null && !t.started;
		}

		private void Add(Item item)
		{
			item.order = nextOrder++;
			items.Add(item);
			sorted = null;
		}

		private void Shift(float amount)
		{
			foreach (Item item in items)
			{
				item.time += amount;
			}
			lastStart += amount;
			duration += amount;
		}

		private List<Item> Sorted
		{
			get
			{
				if (sorted == null)
				{
					sorted = new List<Item>(items);
					sorted.Sort((a, b) => a.time != b.time ? a.time.CompareTo(b.time) : a.order.CompareTo(b.order));
				}
				return sorted;
			}
		}

		internal override void Startup()
		{
		}

		internal override void BeginLoop(int loop)
		{
			if (loop == 0 || loopType == LoopType.Restart)
			{
				RewindChildren();
				lastLocal = -1f;
			}
		}

		internal override void ResetToStart()
		{
			RewindChildren();
			lastLocal = -1f;
			position = 0f;
			completedLoops = 0;
			complete = false;
		}

		private void RewindChildren()
		{
			List<Item> list = Sorted;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				Tween child = list[i].tween;
				if (child != null && child.active)
				{
					child.ResetToStart();
					child.BeginLoop(0);
				}
			}
		}

		internal override void Render(int loop, float loopPosition, bool fireCallbacks)
		{
			// The sequence's own ease (linear unless set) maps its time onto its timeline.
			float local = duration > 0f ? duration * EasedProgress(loop, loopPosition) : 0f;
			if (local >= lastLocal)
			{
				RenderForward(lastLocal, local, fireCallbacks);
			}
			else
			{
				RenderBackward(local);
			}
			if (active)
			{
				lastLocal = local;
			}
		}

		private void RenderForward(float from, float to, bool fireCallbacks)
		{
			foreach (Item item in Sorted)
			{
				if (!active)
				{
					return;
				}
				if (item.callback != null)
				{
					if (fireCallbacks && item.time > from && item.time <= to)
					{
						Fire(item.callback);
					}
					continue;
				}
				Tween child = item.tween;
				if (!child.active || child.complete)
				{
					continue;
				}
				float childPosition = to - item.time - child.delay;
				if (childPosition < 0f)
				{
					continue;
				}
				float childFull = child.duration * child.LoopCountInParent;
				if (childPosition > childFull)
				{
					childPosition = childFull;
				}
				if (child.TargetIsGone())
				{
					continue;
				}
				child.MoveTo(childPosition, fireCallbacks);
			}
		}

		private void RenderBackward(float to)
		{
			List<Item> list = Sorted;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (!active)
				{
					return;
				}
				Tween child = list[i].tween;
				if (child == null || !child.active || !child.started || child.TargetIsGone())
				{
					continue;
				}
				float childPosition = to - list[i].time - child.delay;
				if (childPosition < 0f) childPosition = 0f;
				if (child.complete && childPosition < child.duration * child.LoopCountInParent)
				{
					child.complete = false;
				}
				child.MoveTo(childPosition, false);
			}
		}

		internal override void Deactivate()
		{
			base.Deactivate();
			foreach (Item item in items)
			{
				if (item.tween != null && item.tween.active)
				{
					item.tween.Deactivate();
				}
			}
		}
	}
}
