using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace GameUtilities
{
	/// <summary>
	/// The state of a task; the zero value is a running state.
	/// </summary>
	public enum TaskStatus
	{
		Running,
		Active,
		Suspended,
		Sleeping
	}

	/// <summary>
	/// A piece of work that the TaskManager updates on its thread.
	/// </summary>
	public interface ITask
	{
		TaskStatus TaskStatus { get; }
		int Priority { get; set; }
		void Resume();
		void Suspend();
		/// <param name="fElapsed">milliseconds since this task's last update</param>
		void Update(float fElapsed);
	}

	/// <summary>
	/// Updates every task that is not suspended or sleeping, one pass per Run.
	/// </summary>
	public static class TaskManager
	{
		static ArrayList tasks = new ArrayList();
		static Hashtable lastupdate = new Hashtable();
		static Stopwatch clock = Stopwatch.StartNew();
		static long lastpass = -1;
		static int interval = 0;

		public static int Interval
		{
			get { return interval; }
			set { interval = Math.Max(0, value); }
		}

		public static void Add(ITask task)
		{
			lock(tasks)
			{
				if(tasks.Contains(task)) return;
				tasks.Add(task);
				lastupdate[task] = clock.ElapsedMilliseconds;
			}
		}

		public static bool Contains(ITask task)
		{
			lock(tasks) return tasks.Contains(task);
		}

		/// <summary>
		/// One pass: waits until Interval ms have passed since the last pass, then updates every
		/// running task with the milliseconds elapsed since its own last update, and returns.
		/// </summary>
		public static void Run()
		{
			if(lastpass >= 0)
			{
				long wait = lastpass + interval - clock.ElapsedMilliseconds;
				if(wait > 0) Thread.Sleep((int)wait);
			}
			lastpass = clock.ElapsedMilliseconds;

			ITask[] pass;
			lock(tasks) pass = (ITask[])tasks.ToArray(typeof(ITask));

			foreach(ITask task in pass)
			{
				long now = clock.ElapsedMilliseconds;
				long last;
				lock(tasks) { last = (long)lastupdate[task]; lastupdate[task] = now; }
				if(task.TaskStatus == TaskStatus.Suspended || task.TaskStatus == TaskStatus.Sleeping) continue;
				task.Update((float)(now - last));
			}
		}
	}
}
