/*
 * Defers calls to named public methods of one caller object so that each method runs at most once
 * per batch. Call records a request grouped by method, and Process later invokes the groups in the
 * order their methods were first requested, then empties the queue. While Process runs, or when
 * allowThis is false, Call invokes at once instead of queuing. Within a group only the entries
 * whose caller has the highest Weight are run.
 */
using System.Collections.Generic;

namespace ValneVio.Performance
{
    /// <summary>
    /// インスタンスの指定した関数を複数回呼ばないようにするもの。Methodに指定するものは、overloadされていないものにする。
    /// 
    /// これを使って、redrawやUpdateLayoutなどを避けられる。
    /// 
    /// method実行の呼び出し順は、<br/>
    /// 異なるmethodを呼んだときは、最初に呼ばれたmethodを優先。<br/>
    /// 同じmethodを複数回呼んだときは、一度だけ実行される。<br/>
    /// 
    /// 注意）MouseDraggによる頻度がたかいメソッドだと、時間がかかることをやれない。
    /// </summary>
    public class AvoidMultipleCalling<CallerType> where CallerType : class, ICaller
    {
        /// <summary>
        /// Set for the duration of Process; it sends nested Call requests straight to Invoke, so
        /// callingLogs is not changed while it is being enumerated.
        /// </summary>
        bool ProcessingNow;
        CallerType caller;
        bool IsAllowthis = true;

        /// <summary>
        /// methodごとの呼び出し記録
        /// </summary>
        List<List<CallEntry>> callingLogs = new List<List<CallEntry>> { };

        /// <summary>
        /// 指定したインスタンスのMethodを管理してくれるもの。<br/>
        /// allowThisがfalseの場合、Callはすぐにメソッドを実行する。
        /// </summary>
        public AvoidMultipleCalling(CallerType caller, bool allowThis = true)
        {
            this.caller = caller;
            IsAllowthis = allowThis;

        }

        /// <summary>
        /// methodを呼び出し予約する。Processで呼ばれた順に処理する。
        /// 
        /// メソッドは一度のみ呼ばれる
        /// 
        /// </summary>
        /// <param name="methodName">overloadしていないメソッド名</param>
        /// <param name="args">実行メソッドに渡す引数の配列</param>
        public void Call(string methodName, object[] args = null)
        {
            // GetMethod by name finds only public methods and throws when the name is overloaded;
            // an unknown name is ignored without error.
            var method = typeof(CallerType).GetMethod(methodName);
            if (method == null) return;

            if (ProcessingNow || !IsAllowthis)
            {
                method.Invoke(caller, args);
                return;
            }

            foreach (var logs in callingLogs)
            {
                // Each group is created with one entry, so logs[0] exists and identifies the
                // group's method. A repeated request from the same caller is dropped, which keeps
                // the arguments of the first request.
                if (logs[0].Method == method)
                {
                    bool equal = false;
                    foreach (var log in logs)
                    {
                        if (log.Caller == caller)
                        {
                            equal = true;
                            break;
                        }
                    }
                    if (!equal) logs.Add(new CallEntry(caller, method, args));
                    return;
                }
            }
            var list = new List<CallEntry>();
            list.Add(new CallEntry(caller, method, args));
            callingLogs.Add(list);
        }

        public void Process()
        {
            if (ProcessingNow) return;
            ProcessingNow = true;

            foreach (var logs in callingLogs)
            {
                //優先度
                int priority = int.MinValue;
                //優先度が同じ時も実行したいので、処理するlogはlistで持つ。

                List<CallEntry> priorityLogs = new List<CallEntry>();
                foreach (var log in logs)
                {

                    // Example: weights 2, 5, 5 leave priority 5 and both weight-5 entries.
                    // Starting at int.MinValue means the first entry is always taken.
                    int value = log.Caller.Weight;
                    if (priority == value) priorityLogs.Add(log);
                    else if (priority < value)
                    {
                        priority = value;
                        priorityLogs.Clear();
                        priorityLogs.Add(log);
                    }
                }

                logs.Clear();

                foreach (var log in priorityLogs)
                {
                    // If an invoked method throws, the remaining groups are not run and
                    // ProcessingNow stays true, so later Call requests run immediately and Process
                    // returns at once.
                    log.Method.Invoke(log.Caller, log.Args);
                }

            }
            callingLogs.Clear();
            ProcessingNow = false;
        }
    }
}
