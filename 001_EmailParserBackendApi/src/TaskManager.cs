/*
 * Runs a caller-supplied method on thread-pool tasks and tracks each run under an integer id, so
 * callers can start work, poll its state, progress and result, and ask it to stop. CreateNewTask
 * returns the id, GetTaskResult is polled with it until the status is Finished or Errored, and
 * CancelTask only sets a flag that the running method must read through its is_task_cancelled
 * callback. The id-to-task dictionary is shared by the running tasks and a pruning timer, and one
 * lock guards it in the creating, clearing and result methods.
 */
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaskStatus = System.Threading.Tasks.TaskStatus;

namespace EmailParserBackendApi
{
	public class TaskManager<P, R>
	{
		// P = the type that the task method takes as a parameter
		// R = the type that the task method returns

		public delegate R TaskMethod(P parameter, ReportProgressFunc report_progress, IsTaskCancelled is_task_cancelled);

		/// <summary>
		/// Per-task record; the progress fields and cancel flag are written and read by the
		/// callbacks handed to the running method.
		/// </summary>
		private class TaskData
		{
			public int task_id;
			public Task<R> task;
			public DateTime creation_time;
			public string progress_message = "";
			public int progress_percent;
			public bool cancel_requested;
		};

		TaskMethod task_method;
		Dictionary<int, TaskData> tasks_by_id = new Dictionary<int, TaskData>();
		object mutex_task_manager = new object();
		/// <summary>
		/// Starts at 1 and GetNewTaskId increments before use, so the first id handed out is 2.
		/// </summary>
		int last_task_id = 1;

		const int max_running_tasks = 10;
		const int max_finished_tasks = 10;

		Timer clear_old_tasks_timer;

		public TaskManager(TaskMethod task_method)
		{
			this.task_method = task_method;

			// The first prune runs 10 seconds after construction, then every 60 seconds on a
			// thread-pool thread.
			clear_old_tasks_timer = new Timer( (object state)=>
				{
					ClearOldTasks();
				}, null, 10000, 60000);
		}

		public int CreateNewTask(P task_parameter)
		{
			lock(mutex_task_manager)
			{
				// Counts tasks not yet finished; creation throws only when that count is above
				// max_running_tasks, e.g. with 11 running the next request is refused.
				if (tasks_by_id.Where( kv => IsTaskRunning(kv.Value.task) ).Count() > max_running_tasks )
					throw new Exception("Cannot create new task - there are currently " + max_running_tasks + " tasks running.");

				// Once there are more than max_finished_tasks finished entries, only the single
				// oldest by creation time is dropped per call, so its result can no longer be
				// fetched.
				if (tasks_by_id.Where(kv => IsTaskFinished(kv.Value.task)).Count() > max_finished_tasks)
				{
					var finished_tasks_by_age = tasks_by_id.Where( kv => IsTaskFinished(kv.Value.task) ).OrderBy( (kv)=> kv.Value.creation_time );
					var finished_task_ids_sorted_by_age = finished_tasks_by_age.Select(kv => kv.Key).ToList();
					if (finished_task_ids_sorted_by_age.Count > 0)
						tasks_by_id.Remove(finished_task_ids_sorted_by_age[0]);
				}

				int new_task_id = GetNewTaskId();

				// The callbacks look the task up by id on each call, so they do nothing before the
				// entry is added below or after it has been removed.
				var task = Task.Run( () =>
				{
					ReportProgressFunc report_progress = (percent, message) =>
					{
						try
						{
							if (tasks_by_id.ContainsKey(new_task_id))
							{
								tasks_by_id[new_task_id].progress_message = message;
								tasks_by_id[new_task_id].progress_percent = percent;
							}
						}
						catch { }
					};

					IsTaskCancelled is_task_cancelled = () =>
					{
						try
						{
							if (tasks_by_id.ContainsKey(new_task_id))
								return tasks_by_id[new_task_id].cancel_requested;
							return false;
						}
						catch
						{
							return false;
						}
					};

					// Whatever task_method returns or throws becomes the task's result or fault,
					// read later by GetTaskResult.
					return task_method(task_parameter, report_progress, is_task_cancelled);
				});
				// Registered while still holding the lock, and the id is only returned afterwards,
				// so GetTaskResult never gets an id before its entry exists.
				tasks_by_id.Add(new_task_id, new TaskData() { task_id = new_task_id, task = task, creation_time = DateTime.Now });

				return new_task_id;
			}
		}

		private void ClearOldTasks()
		{
			lock (mutex_task_manager)
			{
				try
				{
					// Names the timer's thread-pool thread the first time it runs here, if it has
					// no name yet.
					if (Thread.CurrentThread.Name == null)
						Thread.CurrentThread.Name = "TaskManager";

					var ten_minutes_ago = DateTime.Now - TimeSpan.FromMinutes(10);
					// Age is measured from creation, not completion: a task created 12 minutes ago
					// that finished a minute ago is removed now, while unfinished tasks are never
					// removed here.
					var old_task_ids = tasks_by_id.Where((kv) => IsTaskFinished(kv.Value.task) && kv.Value.creation_time < ten_minutes_ago).Select(kv => kv.Key).ToList();

					foreach (var task_id in old_task_ids)
						tasks_by_id.Remove(task_id);
				}
				catch (Exception ex)
				{
					OutputHandler.SendMessage("TaskManager.ClearOldTasks(): " + ex.Message, OutputHandler.MessageType.debug);
				}
			}
		}

		public void DebugClearFinishedTasks()
		{
			lock (mutex_task_manager)
			{
				try
				{
					var finished_task_ids = tasks_by_id.Where((kv) => IsTaskFinished(kv.Value.task)).Select(kv => kv.Key).ToList();

					foreach (var task_id in finished_task_ids)
						tasks_by_id.Remove(task_id);
				}
				catch (Exception ex)
				{
					OutputHandler.SendMessage("TaskManager.DebugClearFinishedTasks(): " + ex.Message, OutputHandler.MessageType.debug);
				}
			}
		}

		public bool DoesTaskExist(int task_id)
		{
			return tasks_by_id.ContainsKey(task_id);
		}

		public void CancelTask(int task_id)
		{
			try
			{
				// Only sets the flag; the task keeps running until task_method checks
				// is_task_cancelled, and an unknown id is ignored.
				tasks_by_id[task_id].cancel_requested = true;
			}
			catch { }
		}
			
		public TaskResult<R> GetTaskResult(int task_id)
		{
			lock (mutex_task_manager)
			{
				if (tasks_by_id.ContainsKey(task_id) == false)
					throw new Exception("Task Id " + task_id + " does not exist or has been discarded");

				var task_data = tasks_by_id[task_id];

				// Maps the .NET task state onto the model's three states; only Running carries
				// progress and only RanToCompletion carries a result.
				switch (task_data.task.Status)
				{
					case TaskStatus.Created:
						return new TaskResult<R>() { status = Model.TaskStatus.Running, error_message = "", result = default(R) };
					case TaskStatus.WaitingForActivation:
						return new TaskResult<R>() { status = Model.TaskStatus.Running, error_message = "", result = default(R) };
					case TaskStatus.WaitingToRun:
						return new TaskResult<R>() { status = Model.TaskStatus.Running, error_message = "", result = default(R) };
					case TaskStatus.WaitingForChildrenToComplete:
						return new TaskResult<R>() { status = Model.TaskStatus.Running, error_message = "", result = default(R) };
					case TaskStatus.Running:
						return new TaskResult<R>() { status = Model.TaskStatus.Running, error_message = "", result = default(R), progress_message = tasks_by_id[task_id].progress_message, progress_percent = tasks_by_id[task_id].progress_percent };
					case TaskStatus.RanToCompletion:
						return new TaskResult<R>() { status = Model.TaskStatus.Finished, error_message = "", result = tasks_by_id[task_id].task.Result };
					case TaskStatus.Faulted:
						{
							var exc = task_data.task.Exception;
							// Task.Exception is an aggregate wrapper, so the first inner
							// exception's message is preferred, since it is the one thrown inside
							// task_method.
							if (exc.InnerExceptions.Count > 0)
								return new TaskResult<R>() { status = Model.TaskStatus.Errored, error_message = task_data.task.Exception.InnerExceptions[0].Message, result = default(R) };
							else if (exc.InnerException != null)
								return new TaskResult<R>() { status = Model.TaskStatus.Errored, error_message = task_data.task.Exception.InnerException.Message, result = default(R) };
							else
								return new TaskResult<R>() { status = Model.TaskStatus.Errored, error_message = task_data.task.Exception.Message, result = default(R) };
						}
					case TaskStatus.Canceled:
						// A cancelled task is reported as Errored with a fixed message.
						return new TaskResult<R>() { status = Model.TaskStatus.Errored, error_message = "Task was cancelled", result = default(R) };
					default:
						return new TaskResult<R>() { status = Model.TaskStatus.Errored, error_message = "An unhandled state has occurred.", result = default(R) };
				}
			}
		}

		/// <summary>
		/// Counts upward from the last id handed out, so ids of discarded tasks are not reused.
		/// </summary>
		private int GetNewTaskId()
		{
			//NOTE: Task IDs cannot be zero
			int new_id = last_task_id;
			// Loops past any id already present in the dictionary before recording the new one as
			// last_task_id.
			do
				new_id++;
			while (tasks_by_id.ContainsKey(new_id));

			last_task_id = new_id;
			return new_id;
		}

		private bool IsTaskRunning( Task t)
		{
			// Every not-yet-finished state counts as running, the same states GetTaskResult
			// reports as Running.
			if (t.Status == TaskStatus.Created || t.Status == TaskStatus.WaitingForActivation || t.Status == TaskStatus.WaitingToRun || t.Status == TaskStatus.WaitingForChildrenToComplete || t.Status == TaskStatus.Running)
				return true;

			return false;
		}

		private bool IsTaskFinished(Task t)
		{
			if (t.Status == TaskStatus.RanToCompletion || t.Status == TaskStatus.Canceled || t.Status == TaskStatus.Faulted)
				return true;

			return false;
		}
	}
}
