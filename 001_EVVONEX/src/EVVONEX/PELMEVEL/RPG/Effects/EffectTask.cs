using System;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// A task that runs effects with a task manager of its own as their "task_manager", and is
    /// done when the tasks they started there are done. It hands its own clock down.
    /// </summary>
    public class EffectTask : ITask, ITimeProvider
    {
        private Effect _effect;
        private readonly IScriptInspectable _context;
        private readonly ITaskManager _tasks;

        /// <summary>
        /// One effect, run on the first Update.
        /// </summary>
        public EffectTask(IScriptInspectable context_, Effect effect_)
            : this(context_, false)
        {
            _effect = effect_;
        }

        /// <summary>
        /// Several effects, each a task of its own: one after another, or all at once.
        /// </summary>
        public EffectTask(IScriptInspectable context_, List<Effect> effects_, bool parallel_)
            : this(context_, parallel_)
        {
            for (int i = 0; effects_ != null && i < effects_.Count; ++i)
                _tasks.Add(new EffectTask(context_, effects_[i]));
        }

        private EffectTask(IScriptInspectable context_, bool parallel_)
        {
            _context = context_;
            _tasks = parallel_ ? (ITaskManager)new ParallelTaskScheduler(this) : new SerialTaskScheduler(this);
        }

        public DateTime Now { get; private set; }
        public DateTime RealTime { get { return DateTime.Now; } }

        /// <summary>
        /// Runs the effect now, if it has not run yet; the tasks it starts wait for Update.
        /// </summary>
        public void Start()
        {
            if (_effect != null)
            {
                var effect = _effect;
                _effect = null;
                effect.Execute(_context.With("task_manager", _tasks));
            }
        }

        public bool Update(DateTime now_)
        {
            Now = now_;
            Start();
            _tasks.Update();
            return _tasks.Count == 0;
        }

        public void Cancel()
        {
            _effect = null;
            _tasks.CancelAll();
        }

        /// <summary>
        /// Adds the task to the context's "task_manager"; without one, it runs as far as it can
        /// now.
        /// </summary>
        public static void Queue(IScriptInspectable context_, EffectTask task_)
        {
            var tasks = context_.ScriptGetAs<ITaskManager>("task_manager");
            if (tasks != null)
                tasks.Add(task_);
            else
                task_.Update(DateTime.Now);
        }
    }
}
