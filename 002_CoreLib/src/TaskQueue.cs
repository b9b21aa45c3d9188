using System;
using System.Text.RegularExpressions;
using System.Threading;
using CoreLib.Collections;

namespace CoreLib {
	/// <summary>
	/// Runs tasks in insertion order on one worker thread per processor core. Tasks can be added
	/// only before StartWork. Shared state is guarded by lock(this).
	/// </summary>
	public sealed class TaskQueue{
		private const int DefaultSize = 64;
		private Task[] taskList;
		private int capacity;
		private int usage;
		private int head;
		private Thread[] workers;
		private Task[] currentTasks;
		/// <summary>
		/// Doubles the capacity, or grows it to neededSize where doubling is not enough (as from 0).
		/// </summary>
		public void CheckResize(int neededSize) {
			if (neededSize > capacity) {
				Task[] oldList = taskList;
				taskList = new Task[Math.Max(capacity*2, neededSize)];
				Array.Copy(oldList, 0, taskList, 0, capacity);
				capacity = taskList.Length;
			}
		}
		public TaskQueue() : this(DefaultSize) {}
		bool canAdd = true;
		public TaskQueue(int initialSize){
			taskList = new Task[initialSize];
			capacity = initialSize;
		}
		public void Add(Task task){
			if (!canAdd) throw new Exception("The TaskQueue has already started working, and thus tasks can only be moved around, not added.");
			CheckResize(usage+1);
			taskList[usage++] = task;
		}
		/// <summary>
		/// After this call, Add throws. Each thread receives its index, which selects its slot in
		/// currentTasks.
		/// </summary>
		public void StartWork(){
			canAdd = false;
			 // Worker thread allocation: take core count as the rule
			workers = new Thread[Environment.ProcessorCount];
			currentTasks = new Task[Environment.ProcessorCount];
			for(int i=0; i<workers.Length;i++){
				Thread t = new Thread(DoWork);
				t.Start(i);
			}
		}
		/// <summary>
		/// Records the dequeued task in this worker's slot. When the queue is empty it clears the
		/// slot, so AllIsDone can see the worker is idle; once AllIsDone has released the slots,
		/// there is none to clear.
		/// </summary>
		private Task GetTask(int index){
			lock(this){
				if (head >= usage){
					if (currentTasks != null)
						currentTasks[index] = null;
					return null;
				}
				currentTasks[index] = taskList[head];
				// Clearing the taken slot keeps taskList holding only pending tasks, which
				// FinishCategory's scan depends on.
				taskList[head++] = null;
				return currentTasks[index];
			}
		}
		private void DoWork(object value){
			int index = (int)value;
			while(true){
				Task taskToDo = GetTask(index);
				// A worker thread ends for good the first time it finds the queue empty.
				if (taskToDo == null)
					return;
				taskToDo.DoTask();
				// Copying the handler first means an unsubscribe on another thread cannot null it
				// between the check and the call. The event is raised on the worker thread.
				EventHandler handler = TaskCompleted;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}
		public event EventHandler TaskCompleted;
		/// <summary>
		/// currentTasks exists only between StartWork and completion, so call this only in that
		/// window.
		/// </summary>
		public string[] GetCurrentTaskDescriptions() {
			string[] strings = new String[currentTasks.Length];
			for (int i = 0; i < strings.Length; i++) {
				strings[i] = currentTasks[i] == null ? string.Empty : currentTasks[i].Description;
			}
			return strings;
		}
		/// <summary>
		/// Moves pending tasks of the category to the front, keeping relative order. It then
		/// blocks, polling every 500 ms, until no pending or running task belongs to the category.
		/// Example: pending A1 B1 A2 with category A becomes A1 A2 B1.
		/// </summary>
		public void FinishCategory(string category) {
			lock (this) {
				if (AllIsDone)
					return;
				// We need to pull the group in front, before the rest
				// First copy into security pool
				int total = usage - this.head;
				Task[] tasks = new Task[total];
				for (int i = 0; i < total; i++) {
					tasks[i] = taskList[i+this.head];
				}
				// Then re-add onto the main pool
				Task[] newList = new Task[total];
				int head = 0;
				foreach (Task t in tasks) {
					if (t.IsInCategory(category))
						newList[head++] = t;
				}
				foreach (Task t in tasks) {
					if (!t.IsInCategory(category))
						newList[head++] = t;
				}
				// Finally update our pool
				taskList = newList;
				// The new array holds exactly the pending tasks, so head restarts at zero.
				capacity = usage = total;
				this.head = 0;
			}
			while (true) {
				Thread.Sleep(500);
				lock (this) {
					// Once all is done (perhaps latched by FinishAll), the category is done too.
					if (AllIsDone)
						return;
					// Check if after re-adding, we should be completed
					bool foundSomething = true;
					foreach (Task t in currentTasks) {
						if (t != null) {
							if (t.IsInCategory(category))
								foundSomething = false;
						}
					}
					foreach (Task t in taskList) {
						if (t != null) {
							if (t.IsInCategory(category))
								foundSomething = false;
						}
					}
					if (foundSomething)
						return;
				}
			}
		}
		/// <summary>
		/// Blocks the caller, polling once a second, until AllIsDone reports true.
		/// </summary>
		public void FinishAll() {
			while (true) {
				Thread.Sleep(1000);
				lock (this) {
					if (AllIsDone)
						return;
				}
			}
		}
		/// <summary>
		/// Done means every task has been dequeued and no worker holds one. Once true, the result
		/// is latched and the worker arrays are released.
		/// </summary>
		public bool AllIsDone {
			get {
				lock (this) {
					if (allIsDone)
						return true;
					if (head != usage)
						return false;
					bool nonefound = true;
					foreach (Task t in currentTasks) {
						if (t != null) {
							nonefound = false;
						}
					}
					if (nonefound) {
						workers = null;
						currentTasks = null;
						allIsDone = true;
						return true;
					}
					return false;
				}
			}
		}
		private bool allIsDone = false;
	}
	/// <summary>
	/// Identifiers take the form category-item, each part made of word characters. For example,
	/// "render-12" gives category render and item 12.
	/// </summary>
	public abstract class Task{
		private string category;
		private string item;
		public abstract void TaskOverride();
		public abstract string Description { get; }
		public bool IsDone { get; private set; }
		protected Task(string identifier){
			if (!BreakIntoParts(identifier, out this.category, out this.item))
				throw new Exception(string.Format("The string {0} did not match the correct format of two groups of alphanumeric characters, separated by a dash.", identifier));
		}
		public bool IsInCategory(string category) {
			return (this.category == category);
		}
		public bool IsItem(string category, string item) {
			return (this.category == category && this.item == item);
		}
		/// <summary>
		/// Returns false instead of throwing when the identifier is malformed.
		/// </summary>
		public bool IsItem(string identifier) {
			string categ, item;
			if (!BreakIntoParts(identifier, out categ, out item))
				return false;
			return IsItem(categ, item);
		}
		/// <summary>
		/// A task runs at most once, and a second call throws.
		/// </summary>
		public void DoTask() {
			if (IsDone)
				throw new Exception("The task has already been completed.");
			this.TaskOverride();
			IsDone = true;
		}
		private static bool BreakIntoParts(string identifier, out string category, out string item){
			Regex r = new Regex(@"^(\w+)-(\w+)$");
			Match m = r.Match(identifier);
			if (!m.Success){
				category = item = null;
				return false;
			}
			GroupCollection gc = m.Groups;
			category = gc[1].Value;
			item = gc[2].Value;
			return true;
		}
	}
}
