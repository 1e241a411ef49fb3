/*
 * Subscribes to Unity's log callback when the game starts and keeps every log message in an
 * in-memory history, which can later be turned into one text report. A message is identified by
 * its text plus its stack trace. The first time a pair is seen, it gets a sequential id and an
 * index counted per LogType. Later repeats only bump its occurrence counter. HandleLog fills the
 * lazily created dictionaries and the queue. LogHistoryToString reads them back through
 * LogSpyItem.ToString, which prints the full text only for an id's first occurrence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Log
{
    public static class LogSpy
    {
        /// <summary>
        /// HandleLog queues an entry only while the occurrence number is below this, so occurrences
        /// 1 to 149 of a message are kept and the 150th onwards are counted but not queued.
        /// </summary>
        const int MAX_NUMBER_OF_LOGS_OCCURENCES = 150;

        const string logInstructions = "\nERROR LOG:\n" +
                                        "Each Log message will be fully displayed the first time ONLY.\n" +
                                        "Any Future occurences will only display its Index. No more than 150 occurences will be listed.\n" +
                                        "\n" +
                                        "-------\n" +
                                        "\n";


        /// <summary>
        /// One recorded occurrence; logId links it to the shared counters, so several items can
        /// share one id.
        /// </summary>
        public struct LogSpyItem
        {
            public int logId;
            public int typeLogIndex;
            public int sameLogIndex;
            public LogType logType;
            public string logMessage;
            public string stackTrace;
            public float time;
            public int frame;

            public override string ToString()
            {
                // The total comes from LogsStats at formatting time, so it counts every occurrence
                // seen so far. For example, the third distinct warning seen for the second time of
                // five, at frame 120 and 1.5 s, gives "WARNING#3 [f120, 1500ms, 2/5]".
                string str = string.Format("{0}#{1} [f{2}, {3}ms, {4}/{5}]", logType.ToString().ToUpper(), typeLogIndex, frame,
                    (int)(time * 1000f), sameLogIndex, LogsStats[logId]);

                if (sameLogIndex == 1)
                {
                    string logLines = string.Format("\t{0} {1}", logMessage, stackTrace);
                    // Indents every continuation line of the message and stack trace with a tab so
                    // the block stays under its header.
                    logLines = logLines.Replace("\n", "\r\n\t");
                    str += "\n " + logLines;
                }

                return str;
            }
        }

        /// <summary>
        /// Entries are appended in arrival order and never removed here, so the report lists
        /// occurrences chronologically.
        /// </summary>
        static Queue<LogSpyItem> logHistory;
        static public Queue<LogSpyItem> LogHistory { get { if (logHistory == null) logHistory = new Queue<LogSpyItem>(); return logHistory; } }

        static int currentIndex = 0;
        /// <summary>
        /// Maps message text plus stack trace to its id; the same text logged from another call
        /// path gets a new id.
        /// </summary>
        static Dictionary<string, int> knownLogs;
        static Dictionary<string, int> KnownLogs { get { if (knownLogs == null) knownLogs = new Dictionary<string, int>(); return knownLogs; } }

        /// <summary>
        /// Occurrence count per id, starting at 1.
        /// </summary>
        static Dictionary<int, int> logsStats;
        static Dictionary<int, int> LogsStats { get { if (logsStats == null) logsStats = new Dictionary<int, int>(); return logsStats; } }

        /// <summary>
        /// Per-LogType index fixed when an id is first seen; later repeats reuse it.
        /// </summary>
        static Dictionary<int, int> logsTypeIndex;
        static Dictionary<int, int> LogsTypeIndex { get { if (logsTypeIndex == null) logsTypeIndex = new Dictionary<int, int>(); return logsTypeIndex; } }

        static Dictionary<LogType, int> logCountByType;
        static Dictionary<LogType, int> LogCountByType { get { if (logCountByType == null) logCountByType = new Dictionary<LogType, int>(); return logCountByType; } }


        /// <summary>
        /// Runs once when the runtime loads, before any scene code logs, so no message is missed.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void OnRuntimeMethodLoad()
        {
            Application.logMessageReceived += HandleLog;
        }

        private static void HandleLog(string _logString, string _stackTrace, LogType _type)
        {
            string fullId = string.Format("{0} {1}", _logString, _stackTrace);

            int id, sameLogIndex, typeLogIndex;
            if (KnownLogs.TryGetValue(fullId, out id))
            {
                sameLogIndex = LogsStats[id] + 1;
                LogsStats[id] = sameLogIndex;
                typeLogIndex = LogsTypeIndex[id];
            }
            else
            {
                id = currentIndex++;
                KnownLogs.Add(fullId, id);
                sameLogIndex = 1;

                // TryGetValue yields 0 for an unseen LogType, so the first distinct Error becomes
                // Error#1.
                LogCountByType.TryGetValue(_type, out typeLogIndex);
                typeLogIndex++;
                LogCountByType[_type] = typeLogIndex;

                LogsStats.Add(id, sameLogIndex);
                LogsTypeIndex.Add(id, typeLogIndex);
            }

            // We limit the amount of bizarrly recurring messages to be recorded
            if (sameLogIndex < MAX_NUMBER_OF_LOGS_OCCURENCES)
            {
                // LogsStats[id] equals sameLogIndex here, as both branches above have just stored
                // it.
                LogHistory.Enqueue(new LogSpyItem() { logId = id, typeLogIndex = typeLogIndex, sameLogIndex = LogsStats[id], logType = _type, logMessage = _logString, stackTrace = _stackTrace, time = Time.realtimeSinceStartup, frame = Time.frameCount });
            }
        }

        public static string LogHistoryToString()
        {
            string logStr = logInstructions;

            List<string> log = new List<string>();
            // Dequeues from a copy so the recorded history stays intact and the report can be
            // built again.
            Queue<LogSpyItem> logQueue = new Queue<LogSpyItem>(LogHistory);
            while (logQueue.Count > 0)
            {
                var log1 = logQueue.Dequeue();
                log.Add(log1.ToString());
            }
            logStr += string.Join("\r\n", log.ToArray());

            return logStr;
        }
    }
}
