using System;
using System.Collections.Generic;

namespace aldetor.util
{
	/// <summary>
	/// Tasks that are retried on every ProcessTasks call (once per frame from their owner's
	/// Update) until their function returns true.
	/// </summary>
	public class DelayableTaskQueue
	{
		public class DelayableTask
		{
			private Func<bool> task;

			/// <summary>
			/// _task returns true once it is done; false keeps it queued for the next call.
			/// </summary>
			public DelayableTask(Func<bool> _task)
			{
				this.task = _task;
			}

			public bool Process()
			{
				return this.task == null || this.task();
			}
		}

		private List<DelayableTask> tasks = new List<DelayableTask>();

		public void AddDelayableTask(DelayableTask _task)
		{
			if (_task != null)
			{
				this.tasks.Add(_task);
			}
		}

		/// <summary>
		/// Runs every queued task once, in the order they were added, and drops the ones that are
		/// done. A task added while this runs (for example by another task) first runs on the
		/// next call.
		/// </summary>
		public void ProcessTasks()
		{
			if (this.tasks.Count == 0)
			{
				return;
			}
			List<DelayableTask> current = new List<DelayableTask>(this.tasks);
			for (int i = 0; i < current.Count; ++i)
			{
				if (current[i].Process())
				{
					this.tasks.Remove(current[i]);
				}
			}
		}
	}
}
