/*
 * Times nested jobs with a stack. BeginJob pushes a job stamped with the current time, and EndJob
 * pops the newest job and writes its elapsed time. EndJob then lists the time so far for each job
 * still open.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CoreLib
{
    public class WorkTimer
    {
        private TextWriter stream;
        private Stack<TaskDescription> data = new Stack<TaskDescription>();

        public WorkTimer()
        {
            stream = Console.Out;
        }

        public WorkTimer(TextWriter stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            this.stream = stream;
        }

        public void BeginJob(string information)
        {
            if (information == null)
                throw new ArgumentNullException("information");

            data.Push(new TaskDescription(information));
        }

        public void EndJob()
        {
            // An EndJob with no open job is ignored rather than throwing.
            if (data.Count == 0)
                return;

            var task = data.Pop();
            stream.WriteLine("Finished with " + task.Description);
            stream.WriteLine("Time spent: {0}", task.GetSpentTime());
            ReportTime();
        }

        public void ReportTime()
        {
            // Enumerating a Stack yields the newest entries first, so the innermost open job is
            // listed first.
            foreach (var task in data)
            {
                stream.WriteLine("Time spent so far on \"{0}\": {1}",
                    task.Description, task.GetSpentTime());
            }
            stream.WriteLine();
        }
    }

    public class TaskDescription
    {

        public string Description { get; private set; }
        public DateTime StartTime { get; private set; }

        public TimeSpan GetSpentTime()
        {
            // Uses local wall-clock time, so the span follows any change to the system clock.
            return DateTime.Now - StartTime;
        }

        public TaskDescription(string description)
        {
            StartTime = DateTime.Now;
            Description = description;
        }
    }

}
