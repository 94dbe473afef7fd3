/*
 * Times named code sections and tallies named counts in process-wide static tables, then builds a
 * tab-separated text report from them. GetWatch hands out one shared watch per name and creates it
 * on first request. Start and Stop on that watch add up elapsed time across calls and count nested
 * starts as overlaps. Start returns a disposable PerformenceCounter so that a using block stops
 * the watch; with manual stop the caller must call Stop itself.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

namespace MineTro.Gui
{
    public class PerformanceWatch
    {
        private static Dictionary<string, PerformanceWatch> sm_watches = new Dictionary<string, PerformanceWatch>();
        private static Dictionary<string, int> sm_counters = new Dictionary<string, int>();
        private static StringBuilder sm_comments = new StringBuilder();

        private readonly Stopwatch m_sw = new Stopwatch();
        private int m_counter;
        private int m_overlap;
        private int m_maxOverlap;
        private readonly String m_name;

        /// <summary>
        /// Context names are checked in order, and the first one whose watch is running turns the
        /// request into a nested name. For example, if context "Draw" is running and the name is
        /// "Text", the caller gets watch "Draw.Text". The recursive call passes no context, so each
        /// call nests only one level.
        /// </summary>
        public static PerformanceWatch GetWatch(string name, string[] checkContext = null)
        {
            if (checkContext != null)
            {
                foreach (var c in checkContext)
                {
                    if (sm_watches.ContainsKey(c))
                    {
                        if (sm_watches[c].m_sw.IsRunning)
                            return GetWatch(c + "." + name);
                    }
                }
            }

            if (!sm_watches.ContainsKey(name))
                sm_watches.Add(name, new PerformanceWatch(name));
            return sm_watches[name];
        }

        public static void IncreaseCount(String name, int count)
        {
            if (!sm_counters.ContainsKey(name))
                sm_counters.Add(name, 0);
            // Each call adds onto the running total for the name, which starts at zero.
            sm_counters[name] = sm_counters[name] + count;
        }

        /// <summary>
        /// Watches handed out earlier still work, but they are no longer in the table, so their
        /// times drop out of later reports.
        /// </summary>
        public static void Reset()
        {
            sm_watches.Clear();
            sm_counters.Clear();
            sm_comments.Clear();
        }

        public static string GetResult()
        {

            var sb = new StringBuilder();
            sb.AppendLine("Label\t\tMilliseconds\tCounter\tMaxOverlaps");
            sb.AppendLine(sm_comments.ToString());
            sb.AppendLine("--------------------------------------------------------");
            // Counters print in dictionary order, while the watches below are sorted by name.
            foreach (var key in sm_counters.Keys)
            {
                sb.AppendFormat("{0}\t\t{1}", key, sm_counters[key]);
                sb.AppendLine();
            }
            sb.AppendLine("--------------------------------------------------------");
            foreach (var v in sm_watches.Values.OrderBy(_ => _.m_name))
            {
                v.ReportTo(sb);
                sb.AppendLine();
                sb.AppendLine("--------------------------------------------------------");
            }
            return sb.ToString();
        }

        public static void AddComment(String comment)
        {
            sm_comments.AppendLine(comment);
        }

        private PerformanceWatch(string name)
        {
            m_name = name;
        }

        private void ResetWatch()
        {
            m_sw.Reset();
            m_counter = 0;
            m_overlap = 0;
            m_maxOverlap = 0;
        }

        private void ReportTo(StringBuilder sb)
        {
            sb.AppendFormat("{0}\t\t{1}\t{2}\t{3}", m_name, m_sw.ElapsedMilliseconds, m_counter, m_maxOverlap);
        }

        /// <summary>
        /// Starting a watch that is already running records nesting and does not restart the
        /// timing. For example, Start, Start, Stop, Stop gives counter 2 and max overlap 1, and the
        /// time runs from the first Start to the last Stop.
        /// </summary>
        public PerformenceCounter Start(bool isManualStop = false)
        {
            m_counter ++;
            if (m_sw.IsRunning)
            {
                m_overlap++;
                m_maxOverlap = Math.Max(m_overlap, m_maxOverlap);
            }
            else
                m_sw.Start();

            if (isManualStop)
                return null;
            else
                return new PerformenceCounter(this);
        }

        /// <summary>
        /// Each Stop undoes one Start, and the stopwatch pauses only when no overlapping starts
        /// remain.
        /// </summary>
        public void Stop()
        {
            if (m_overlap > 0)
                m_overlap--;
            else
                m_sw.Stop();
        }
    }

    /// <summary>
    /// Disposing calls Stop once, which pairs it with the Start that created it.
    /// </summary>
    public class PerformenceCounter : IDisposable
    {
        private PerformanceWatch m_watch;

        public PerformenceCounter(PerformanceWatch watch)
        {
            this.m_watch = watch;
        }

        public void Dispose()
        {
            m_watch.Stop();
            m_watch = null;
        }
    }
}
