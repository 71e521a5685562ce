using System;
using System.Collections.Generic;

namespace EVVONEX.Core.Tasks
{
	/// <summary>
	/// A unit of work run by an ITaskManager; Update returns true once it is finished.
	/// </summary>
	public interface ITask
	{
		bool Update(DateTime now_);
		void Cancel();
	}

	public interface ITaskManager
	{
		void Add(ITask task_);
		/// <summary>
		/// Advances the tasks; a serial manager runs one at a time, in the order they were added.
		/// </summary>
		void Update();
		void CancelAll();
		/// <summary>
		/// Drops the tasks without cancelling them; the manager accepts no more.
		/// </summary>
		void Discard();
		int Count { get; }
		bool IsSerial { get; }
	}

	/// <summary>
	/// Waits for a duration, a condition and, if asked, an explicit Callback, then runs OnComplete.
	/// </summary>
	public class WaitTask : ITask
	{
		public object Owner { get; private set; }
		public string ID { get; private set; }
		public TimeSpan Duration = TimeSpan.Zero;
		public Func<bool> Until;
		public bool WaitForCallback;
		public Action OnComplete;
		public Action OnCancel;

		private DateTime? _start;
		private bool _calledBack;

		public static WaitTask Get(object owner_, string id_ = null)
		{
			return new WaitTask { Owner = owner_, ID = id_ };
		}

		/// <summary>
		/// Releases a task waiting for a callback; may come before the task starts.
		/// </summary>
		public void Callback()
		{
			_calledBack = true;
		}

		public bool Update(DateTime now_)
		{
			_start = _start ?? now_;
			if (now_ - _start.Value < Duration || (Until != null && !Until()) || (WaitForCallback && !_calledBack))
			{
				return false;
			}
			if (OnComplete != null)
			{
				OnComplete();
			}
			return true;
		}

		public void Cancel()
		{
			if (OnCancel != null)
			{
				OnCancel();
			}
		}

		public override string ToString()
		{
			return "WaitTask(" + (ID ?? (Owner != null ? Owner.ToString() : "")) + ")";
		}
	}

	public abstract class BaseTaskManager : ITaskManager
	{
		protected readonly List<ITask> _tasks = new List<ITask>();
		private readonly ITimeProvider _time;
		private bool _discarded;

		protected BaseTaskManager(ITimeProvider time_)
		{
			_time = time_;
		}

		public int Count { get { return _tasks.Count; } }
		public abstract bool IsSerial { get; }

		public void Add(ITask task_)
		{
			if (task_ == null) throw new ArgumentNullException(nameof(task_));
			if (_discarded) throw new InvalidOperationException("task manager was discarded");
			_tasks.Add(task_);
		}

		protected DateTime Now { get { return _time != null ? _time.Now : DateTime.Now; } }

		/// <summary>
		/// Runs one task; a finished or throwing task is taken out of the list.
		/// </summary>
		protected bool Run(ITask task_)
		{
			bool done = true;
			try
			{
				done = task_.Update(Now);
			}
			finally
			{
				if (done) _tasks.Remove(task_);
			}
			return done;
		}

		public abstract void Update();

		public void CancelAll()
		{
			var tasks = _tasks.ToArray();
			_tasks.Clear();
			foreach (var task in tasks)
			{
				task.Cancel();
			}
		}

		public void Discard()
		{
			_tasks.Clear();
			_discarded = true;
		}
	}

	/// <summary>
	/// Runs tasks one after another; several finishing in one Update run in the same Update.
	/// </summary>
	public class SerialTaskScheduler : BaseTaskManager
	{
		public SerialTaskScheduler(ITimeProvider time_) : base(time_) { }

		public override bool IsSerial { get { return true; } }

		public override void Update()
		{
			while (_tasks.Count > 0 && Run(_tasks[0])) { }
		}
	}

	/// <summary>
	/// Advances every task on each Update, including tasks added during it on the next one.
	/// </summary>
	public class ParallelTaskScheduler : BaseTaskManager
	{
		public ParallelTaskScheduler(ITimeProvider time_) : base(time_) { }

		public override bool IsSerial { get { return false; } }

		public override void Update()
		{
			foreach (var task in _tasks.ToArray())
			{
				if (_tasks.Contains(task)) Run(task);
			}
		}
	}

	/// <summary>
	/// An index of running tasks by ID, so scripts can cancel them by name.
	/// </summary>
	public class TaskCollection
	{
		private readonly Dictionary<string, List<ITask>> _tasks = new Dictionary<string, List<ITask>>();

		public void Add(string id_, ITask task_)
		{
			List<ITask> list;
			if (!_tasks.TryGetValue(id_, out list))
			{
				_tasks[id_] = list = new List<ITask>();
			}
			list.Add(task_);
		}

		public void Cancel(string id_)
		{
			List<ITask> list;
			if (_tasks.TryGetValue(id_, out list))
			{
				_tasks.Remove(id_);
				list.ForEach(t => t.Cancel());
			}
		}

		public void Cancel()
		{
			var all = new List<ITask>();
			foreach (var list in _tasks.Values) all.AddRange(list);
			_tasks.Clear();
			all.ForEach(t => t.Cancel());
		}
	}
}
