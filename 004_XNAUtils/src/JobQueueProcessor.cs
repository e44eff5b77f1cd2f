using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;

namespace XNAUtils
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class JobQueueProcessor
    {
        /// <summary>
        /// Runs jobs one after another, in the order they were added, on a thread of its own that
        /// first runs threadInit. AddJob does not wait for the job. The thread is a background
        /// one, so a game that exits without killing it still ends.
        /// </summary>
        public class Processor
        {
            readonly Queue<FSharpFunc<Unit, Unit>> jobs = new Queue<FSharpFunc<Unit, Unit>>();
            readonly Thread thread;
            bool killed;

            public Processor(FSharpFunc<Unit, Unit> threadInit)
            {
                thread = new Thread(() =>
                {
                    threadInit.Invoke(null);
                    FSharpFunc<Unit, Unit> job;
                    while ((job = NextJob()) != null)
                        job.Invoke(null);
                });
                thread.IsBackground = true;
                thread.Start();
            }

            /// <summary>
            /// Waits for a job; null once killed and every queued job has been taken.
            /// </summary>
            FSharpFunc<Unit, Unit> NextJob()
            {
                lock (jobs)
                {
                    while (jobs.Count == 0 && !killed)
                        Monitor.Wait(jobs);
                    return jobs.Count > 0 ? jobs.Dequeue() : null;
                }
            }

            public void AddJob(FSharpFunc<Unit, Unit> job)
            {
                lock (jobs)
                {
                    jobs.Enqueue(job);
                    Monitor.Pulse(jobs);
                }
            }

            /// <summary>
            /// Lets the jobs already queued run, then stops the thread and waits for it.
            /// </summary>
            public void KillAndWait()
            {
                lock (jobs)
                {
                    killed = true;
                    Monitor.Pulse(jobs);
                }
                thread.Join();
            }
        }
    }
}
