/*
 * Checks the smaller helpers: the task queue with its worker threads and categories, the nested
 * work timer, the statistics in MathEx, and small types such as Range, ByteFlag, Cached, the
 * filtering enumerator, enum attribute lookup and SharedResource. The threaded checks run real
 * threads and sleeps, so their waits count towards timing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CoreLib.Collections;
using CoreLib.Graphics.Photoshop;
using CoreLib.Numeric;
using Xunit;

namespace CoreLib.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Sleeps for its time, then records its id. The id goes to the Task base, which reads the
        /// text before the dash as the category: save-3 is in category save, and an id with no dash
        /// is refused.
        /// </summary>
        class Job : Task
        {
            readonly string id;
            readonly ConcurrentQueue<string> done;
            readonly int time;
            public Job(string id, ConcurrentQueue<string> done, int time = 20) : base(id) { this.id = id; this.done = done; this.time = time; }
            public override string Description => id;
            public override void TaskOverride() { Thread.Sleep(time); done.Enqueue(id); }
        }

        [Fact]
        public void TaskQueue_RunsTasksByCategoryAndFinishesAll()
        {
            var done = new ConcurrentQueue<string>();
            var queue = new TaskQueue(0);
            for (int i = 0; i < 6; i++)
            {
                queue.Add(new Job("load-" + i, done));
                queue.Add(new Job("save-" + i, done));
            }
            int completed = 0;
            // The counter is raised with Interlocked because TaskCompleted fires on the worker
            // threads.
            queue.TaskCompleted += (s, e) => Interlocked.Increment(ref completed);
            queue.StartWork();
            // Once work has started, the queue takes no more tasks.
            Assert.Throws<Exception>(() => queue.Add(new Job("late-1", done)));
            // FinishCategory returns only when every save task is done, whatever state the load
            // tasks are in.
            queue.FinishCategory("save");
            Assert.Equal(6, done.Count(d => d.StartsWith("save-")));
            queue.FinishAll();
            Assert.True(queue.AllIsDone);
            Assert.Equal(12, done.Count);
            // TaskCompleted fired exactly once per task.
            Assert.Equal(12, completed);
            Assert.Throws<Exception>(() => new Job("no dash", done));

            // All is done before the workers of an empty queue ask for a task; a category is
            // finished once FinishAll on another thread has seen all done.
            var empty = new TaskQueue();
            lock (empty)
            {
                empty.StartWork();
                Assert.True(empty.AllIsDone);
            }
            var slow = new TaskQueue();
            // The 850 ms job outlasts the 200 ms pause, so FinishCategory is called while
            // FinishAll on the other thread is still waiting.
            slow.Add(new Job("slow-1", done, 850));
            slow.StartWork();
            var finishAll = new Thread(slow.FinishAll);
            finishAll.Start();
            Thread.Sleep(200);
            slow.FinishCategory("slow");
            finishAll.Join();
            Assert.True(slow.AllIsDone);
        }

        [Fact]
        public void WorkTimer_ReportsNestedJobs()
        {
            var output = new StringWriter();
            var timer = new WorkTimer(output);
            timer.BeginJob("outer");
            timer.BeginJob("inner");
            // Ending the inner job reports it, together with the time spent so far on the outer
            // job, which is still open.
            timer.EndJob();
            string text = output.ToString();
            Assert.Contains("Finished with inner", text);
            Assert.Contains("Time spent so far on \"outer\"", text);
            timer.EndJob();
            Assert.Contains("Finished with outer", output.ToString());
        }

        [Fact]
        public void MathEx_AverageVarianceDeviationAndMedian()
        {
            // Variance divides by the count: mean 3, squared deviations 1 + 1 = 2, and 2 / 2 = 1;
            // for 1, 5, 1, 5 each squared deviation is 4, 16 / 4 = 4, and its root is 2.
            Assert.Equal(3, MathEx.GetAverage(new double[] { 2, 4 }));
            Assert.Equal(1, MathEx.GetVariance(new double[] { 2, 4 }));
            Assert.Equal(2, MathEx.GetStandardDeviation(new double[] { 1, 5, 1, 5 }));
            // The median sorts first: an even count averages the middle two, (3 + 5) / 2 = 4; an
            // odd count takes the middle one, 5; an empty array gives 0.
            Assert.Equal(4, MathEx.GetMedian(new double[] { 7, 1, 5, 3 }));
            Assert.Equal(5, MathEx.GetMedian(new double[] { 9, 5, 1 }));
            Assert.Equal(0, MathEx.GetMedian(new double[0]));
        }

        [Fact]
        public void SmallHelpers_RangeByteFlagCachedAndEnumerator()
        {
            // The bounds can be given in either order: Range(5, 2) holds 2 to 5 inclusive, with
            // distance 3; adding ranges adds their first and second values in turn, 5 + 10 and 2 +
            // 20.
            var range = new Range(5, 2);
            Assert.True(range.Contains(3) && range.Contains(5) && range.Contains(2.5));
            Assert.False(range.Contains(6));
            Assert.Equal(3, range.Distance);
            Assert.Equal(new Range(15, 22), range + new Range(10, 20));

            // Flag 0 is the lowest bit: true, false, true gives 1 + 4 = 5; setting bit 1 and
            // clearing bit 0 gives 2 + 4 = 6.
            var flag = new ByteFlag(true, false, true);
            Assert.Equal(5, (byte)flag);
            flag[1] = true;
            flag[0] = false;
            Assert.Equal(6, (byte)flag);

            int runs = 0;
            // The loader runs only on the first read; the cast returns the same value, and Reload
            // runs the loader again.
            var cached = new Cached<string>(() => "v" + ++runs);
            Assert.False(cached.IsLoaded);
            Assert.Equal("v1", cached.Data);
            Assert.Equal("v1", (string)cached);
            cached.Reload();
            Assert.Equal("v2", cached.Data);

            var mixed = new List<object> { 1, "a", 2.0, "b" };
            var strings = new List<string>();
            // Yields only the items of the target type, so the numbers are skipped.
            foreach (string s in mixed.GetEnumerator<object, string>()) strings.Add(s);
            Assert.Equal(new[] { "a", "b" }, strings);

            Assert.Equal("mul ", BlendMode.Multiply.GetEnumAttribute<KeywordAttribute, BlendMode>().Keyword);
            // An undefined value such as 99 gives null instead of throwing.
            Assert.Null(((BlendMode)99).GetEnumAttribute<KeywordAttribute, BlendMode>());

            // Two threads checking out one resource never hold it at once.
            var shared = new SharedResource<object>();
            int holders = 0, overlaps = 0;
            ThreadStart use = () =>
            {
                for (int i = 0; i < 1000000; i++)
                    if (shared.TryCheckOut())
                    {
                        // A count above 1 means the other thread held the resource at the same
                        // moment.
                        if (Interlocked.Increment(ref holders) > 1) Interlocked.Increment(ref overlaps);
                        Interlocked.Decrement(ref holders);
                        // Dispose gives the resource back so the other thread can take it.
                        shared.Dispose();
                    }
            };
            var other = new Thread(use);
            other.Start();
            use();
            other.Join();
            Assert.Equal(0, overlaps);
        }
    }
}
