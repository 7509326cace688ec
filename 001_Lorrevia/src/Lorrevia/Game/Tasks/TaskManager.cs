using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Lorrevia.Utils;
using UnityEngine;

namespace Lorrevia.Game.Tasks
{
	/// <summary>
	/// Runs posted work one task at a time, in posting order, on a worker thread. Completion
	/// handlers run later on the main thread, from Update. Created on first use, on a GameObject
	/// that survives scene loads.
	/// </summary>
	public class TaskManager : MonoBehaviour
	{
		/// <summary>
		/// debugInfo is for the operation to record how far it got; DebugPendingTasks shows it.
		/// </summary>
		public delegate void TaskOperation(object parameters, Future<string> debugInfo);

		private class PendingTask
		{
			public TaskOperation Operation;
			public object Parameters;
			public Action<object, Exception> OnComplete;
			public Future<string> DebugInfo = new Future<string>();
			public Exception Error;
		}

		private static TaskManager instance;

		public static TaskManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("TaskManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<TaskManager>();
				}
				return instance;
			}
		}

		private readonly object sync = new object();
		private Queue<PendingTask> queue = new Queue<PendingTask>();
		private PendingTask running;
		private List<PendingTask> finished = new List<PendingTask>();
		private Thread worker;
		private bool stopping;

		/// <summary>
		/// onComplete gets parameters and the exception the operation threw, or null.
		/// </summary>
		public void Post(TaskOperation operation, object parameters = null, Action<object, Exception> onComplete = null)
		{
			lock (sync)
			{
				queue.Enqueue(new PendingTask { Operation = operation, Parameters = parameters, OnComplete = onComplete });
				if (worker == null)
				{
					worker = new Thread(Work);
					worker.IsBackground = true;
					worker.Name = "TaskManager";
					worker.Start();
				}
				Monitor.Pulse(sync);
			}
		}

		/// <summary>
		/// Tasks queued or running; finished tasks whose handler has not run yet are not counted.
		/// </summary>
		public int PendingTaskCount
		{
			get
			{
				lock (sync)
				{
					return queue.Count + (running != null ? 1 : 0);
				}
			}
		}

		public string DebugPendingTasks()
		{
			StringBuilder sb = new StringBuilder();
			lock (sync)
			{
				if (running != null)
				{
					Describe(sb, running, "running");
				}
				foreach (PendingTask task in queue)
				{
					Describe(sb, task, "queued");
				}
			}
			return sb.ToString();
		}

		private static void Describe(StringBuilder sb, PendingTask task, string state)
		{
			sb.Append('[').Append(state).Append(' ').Append(task.Operation.Method.Name);
			if (task.DebugInfo.Value != null)
			{
				sb.Append(": ").Append(task.DebugInfo.Value);
			}
			sb.Append("] ");
		}

		/// <summary>
		/// Blocks until every posted task has run and its handler has been called. onWait runs on
		/// each pass, so the caller can keep pumping what the tasks wait for.
		/// </summary>
		public void EndAllTasks(Action onWait)
		{
			while (PendingTaskCount > 0)
			{
				if (onWait != null)
				{
					onWait();
				}
				DeliverFinished();
				Thread.Sleep(1);
			}
			DeliverFinished();
		}

		private void Work()
		{
			while (true)
			{
				PendingTask task;
				lock (sync)
				{
					while (queue.Count == 0 && !stopping)
					{
						Monitor.Wait(sync);
					}
					if (stopping)
					{
						return;
					}
					task = queue.Dequeue();
					running = task;
				}
				try
				{
					task.Operation(task.Parameters, task.DebugInfo);
				}
				catch (Exception e)
				{
					task.Error = e;
				}
				lock (sync)
				{
					running = null;
					finished.Add(task);
				}
			}
		}

		private void DeliverFinished()
		{
			PendingTask[] done;
			lock (sync)
			{
				if (finished.Count == 0)
				{
					return;
				}
				done = finished.ToArray();
				finished.Clear();
			}
			foreach (PendingTask task in done)
			{
				try
				{
					if (task.OnComplete != null)
					{
						task.OnComplete(task.Parameters, task.Error);
					}
					else if (task.Error != null)
					{
						Debug.LogException(task.Error);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		void Update()
		{
			DeliverFinished();
		}

		void OnDestroy()
		{
			lock (sync)
			{
				stopping = true;
				Monitor.Pulse(sync);
			}
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
