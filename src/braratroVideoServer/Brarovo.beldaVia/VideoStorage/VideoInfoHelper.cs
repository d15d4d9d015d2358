/*
 * Fetches AviDemux video info in the background for closed files that have no measured fps. Start
 * and AddTask fill a shared queue held under lock, with one entry per file path. A single worker
 * thread wakes on taskEvent or every 30 seconds and hands queued files to thread-pool jobs, at
 * most five at once, tracked by an Interlocked counter. Each job calls AviDemuxHelper.GetVideoInfo
 * and raises OnFinished with the result. Stop clears the queue, kills running avidemux2_cli.exe
 * processes and aborts the worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;

namespace Brarovo.beldaVia.VideoStorage {
    class VideoInfoHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoInfoHelper));

        /// <summary>
        /// Invoked on a thread-pool thread with the parsed info and its file, and only when
        /// GetVideoInfo returned non-null.
        /// </summary>
        public Finished OnFinished;

        /// <summary>
        /// Pending files, at most one per StrFilePath, accessed only under lock on this list. Index
        /// 0 is taken next.
        /// </summary>
        private readonly List<VideoData> filesStack = new List<VideoData>();

        private Thread thread;

        /// <summary>
        /// Wakes WorkThread. AddTask and Start set it, and the worker also wakes by itself every 30
        /// s.
        /// </summary>
        private ManualResetEvent taskEvent = new ManualResetEvent(true);

        private const int MaxAviDemuxProcess = 5;
        /// <summary>
        /// Number of running info jobs, changed with Interlocked; WorkThread stops dispatching
        /// while it is at 5.
        /// </summary>
        private int aviDemuxProcessCount;
        /// <summary>
        /// Queues every closed file without RealFps from all groups, skipping paths already queued,
        /// then sorts the whole queue by TimeBegin. The worker is created on the first call, or
        /// again after Stop.
        /// </summary>
        public void Start(Dictionary<string, List<VideoData>> files)
        {
            taskEvent.Reset();
            lock (filesStack)
            {
                foreach (var v in files)
                {
                    foreach (var file in v.Value)
                    {
                        if (IsNeedGetVideoInfo(file))
                        {
                            if (filesStack.SingleOrDefault(f1 => f1.StrFilePath == file.StrFilePath) == null)
                            {
                                filesStack.Add(file);
                            }
                        }
                    }
                }
                Log.Info("filesStack count: "+filesStack.Count);
                // Sorting also reorders files that AddTask had put at the front.
                filesStack.Sort((VideoData f1, VideoData f2) => f1.TimeBegin.CompareTo(f2.TimeBegin));

                if (thread == null)
                {
                    thread = new Thread(WorkThread);
                    thread.Start();
                }
            }
            taskEvent.Set();
        }

        /// <summary>
        /// Reading MainModule can throw for processes this one may not inspect; those yield null
        /// and are passed over.
        /// </summary>
        private static string GetModuleName(Process p)
        {
            try
            {
                if (p.MainModule != null)
                    return p.MainModule.ModuleName;
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static bool IsNeedGetVideoInfo(VideoData file)
        {
            // Only closed files without a measured fps need info.
            return file.BClosed && !file.RealFps.HasValue;
        }

        /// <summary>
        /// Puts the file at the front so it runs before queued ones, and ignores duplicates by
        /// path. Keeping paths unique also keeps SingleOrDefault from throwing, as it does on more
        /// than one match.
        /// </summary>
        public void AddTask(VideoData v)
        {
            Log.Debug("AddTask: " + v);
            if (!IsNeedGetVideoInfo(v))
            {
                Log.Debug("skeep");
                return;
            }
            lock (filesStack)
            {
                if (filesStack.SingleOrDefault(f => f.StrFilePath == v.StrFilePath) == null)
                {
                    Log.Debug("Add file: " + v.StrFilePath);
                    filesStack.Insert(0, v);
                    taskEvent.Set();
                }
            }
        }
        /// <summary>
        /// Clears the queue and kills every running avidemux2_cli.exe on the machine, not only
        /// those started here. It then aborts the worker and waits up to 2 s. Jobs already on the
        /// thread pool are not cancelled; their GetVideoInfo sees the killed process. Clearing
        /// thread lets a later Start create a new worker.
        /// </summary>
        public void Stop()
        {
            Log.Info("Stop");
            lock (filesStack)
            {
                 filesStack.Clear();   
            }
            foreach (var process in Process.GetProcesses())
            {
                if (GetModuleName(process) == "avidemux2_cli.exe")
                {
                    Log.Info("Kill avidemux2_cli.exe");
                    int? id = null;
                    try
                    {
                        id = process.Id;
                        process.Kill();
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed kill " + id, e);
                    }
                }
                process.Dispose();
            }
            if (thread != null)
            {
                // The abort is caught and logged by WorkThread's catch.
                thread.Abort();
                thread.Join(2000);
                thread = null;
            }
            Log.Info("Stop finish");
        }

        /// <summary>
        /// Waits for a signal or 30 s, then hands queued files to StartNextTask until the queue is
        /// empty or five jobs run. A finishing job does not set the event, so files held back by
        /// the limit wait for the next AddTask, Start or 30 s timeout.
        /// </summary>
        private void WorkThread()
        {
            try
            {
                while (true)
                {
                    taskEvent.WaitOne(30000);
                    // Reset before draining: AddTask needs the lock to Set, so a Set it makes
                    // during the drain lands afterwards and is kept for the next round.
                    taskEvent.Reset();

                    lock (filesStack)
                    {
                        while (filesStack.Count > 0 && aviDemuxProcessCount < MaxAviDemuxProcess)
                        {
                            var file = filesStack[0];
                            filesStack.RemoveAt(0);
                                StartNextTask(file);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Log.Error("WorkThread Exception", e);
            }
        }

        /// <summary>
        /// Counts the job before queuing it, so the dispatch loop sees the new total at once, and
        /// the finally decrements it whatever the outcome. A failed or null result is logged, and
        /// the file is not queued again.
        /// </summary>
        private void StartNextTask(VideoData file)
        {
            Log.DebugFormat("Start: {0}, file: {1}", aviDemuxProcessCount, file.StrFilePath);
            Interlocked.Increment(ref aviDemuxProcessCount);
            ThreadPool.QueueUserWorkItem(delegate
            {
                Log.DebugFormat("count: {0}, file={1}", aviDemuxProcessCount, file.StrFilePath);
                try
                {
                    var info = AviDemuxHelper.GetVideoInfo(file.StrFilePath);
                    if (info != null)
                    {
                        Log.Info("Finish getInfo: " + info);
                        if (OnFinished != null)
                        {
                            OnFinished(info, file);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("ExecLater failed", e);
                }
                finally
                {
                    Interlocked.Decrement(ref aviDemuxProcessCount);
                    Log.DebugFormat("End, count: {0}, file={1}", aviDemuxProcessCount, file.StrFilePath);
                }
            });
        }
    }
}
