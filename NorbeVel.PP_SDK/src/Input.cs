/*
 * Lazily created singleton that watches (type, address) items for application delegates: a
 * background poller thread asks the PollingEvent provider for each watched item every cycle and
 * starts each delegate on its own thread when one of its values changed. Register and DeRegister
 * edit a copy of the shared poll list and write it back under the same cycle mutex as the poller,
 * keeping it sorted so each delegate's entries are adjacent, which SendPollResult needs for
 * grouping. Messages from the PP become GeneralEventData raised through SendingGeneralData, and
 * queued forms are closed by the poller after each cycle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using NorbeVel.PP_SDK;

namespace NorbeVel.PP_SDK
{
    /// <summary>
    /// This class polls values through a registered provider and notifies the registered
    /// delegates when the polled values change. It also forwards general data, errors,
    /// alarms and messages from the PP to the applications.
    /// </summary>
    public class Input
    {
        #region Attributes

        private static Input m_exemplar = null;     // This is the Singleton object in Input. 

        // General input handling
        bool m_endThread;                        // Indicates whether the main thread should be stopped.
        Thread refreshThread;                    // The thread that runs the most recently started poll callback.
        List<GeneralDelegate> m_generalEventHandlerList = new List<GeneralDelegate>();
        /// <summary>
        /// Guards m_FormsToCloseList, which CloseFormRequest fills from any thread and
        /// KillDyingForms empties on the poller thread.
        /// </summary>
        private object m_objClosingLock = new object();
        private List<FormBase> m_FormsToCloseList = new List<FormBase>();

        // Event handlers
        private GeneralDelegate m_generalDataHandler;
        /// <summary>
        /// Handlers added through the events below; each stays null while nothing is subscribed,
        /// and every use checks for null first.
        /// </summary>
        private AlarmInfoReqDelegate m_alarmInfoReqHandler;
        /// <summary>
        /// Without a subscriber DoPoll returns NaN for every item.
        /// </summary>
        private PollReqDelegate m_pollReqHandler;

        // Polling attributes
        private static List<CallBackListElem> m_callbackList = new List<CallBackListElem>();
        private int m_pollCycleTime = 100;		          // Offset between poll passes in milliseconds. 

        #endregion // Attributes

        #region Types

        /// <summary>
        /// One subscription: a delegate watching one (type, adr) item. An item may appear once per
        /// delegate, and only one of those entries has check set.
        /// </summary>
        private struct ListElem
        {
            /// <summary>
            /// Set by Update when the entry's value changed or was first filled, and cleared again
            /// by SendPollResult once reported.
            /// </summary>
            public bool send;
            /// <summary>
            /// Marks the single entry per item whose value is actually requested from the provider;
            /// the other entries for that item receive copies of its result.
            /// </summary>
            public bool check;
            public PollDelegate del;
            public PollType type;
            public uint adr;
            /// <summary>
            /// Last polled value and, below, the value the next poll is compared to; NaN means the
            /// entry has not received a value yet.
            /// </summary>
            public double value;
            public double oldValue;

            /// <summary>
            /// The int parameter is ignored and only gives the struct a constructor; the NaN
            /// defaults make the first poll of a new entry count as new data.
            /// </summary>
            public ListElem(int dummie)
            {
                send = false;
                check = false;
                del = null;
                type = PollType.Input;
                adr = 0;
                value = Double.NaN;
                oldValue = Double.NaN;
            }
        }

        /// <summary>
        /// Shared store of all ListElem entries. Callers never touch the stored list directly: they
        /// read a copy through list and replace the whole content through ReplaceWith.
        /// </summary>
        private static class PollList
        {
            private static List<ListElem> m_listCopy;
            private static List<ListElem> m_list = new List<ListElem>();
            private static Mutex pollListMutex = new Mutex();
            /// <summary>
            /// Held by the poll cycle and by Register and DeRegister across their whole copy,
            /// modify and write-back, so one cannot overwrite the other's changes; pollListMutex
            /// only protects a single read or write.
            /// </summary>
            public static Mutex cycMutex = new Mutex();

            /// <summary>
            /// Returns a fresh copy taken under pollListMutex, so the caller can iterate or change
            /// it without holding a lock.
            /// </summary>
            public static List<ListElem> list
            {
                get
                {
                    pollListMutex.WaitOne();
                    m_listCopy = new List<ListElem>(m_list);
                    pollListMutex.ReleaseMutex();
                    return m_listCopy;
                }
            }

            /// <summary>
            /// Clears the stored list and copies every element of lNew in; ListElem is a struct, so
            /// later changes to lNew do not reach the stored entries.
            /// </summary>
            public static void ReplaceWith(List<ListElem> lNew)
            {
                pollListMutex.WaitOne();
                m_list.Clear();
                for (int i = 0; i < lNew.Count; i++)
                {
                    m_list.Add(lNew[i]);
                }
                pollListMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Result of one cycle for one delegate: the delegate and the values of all its entries,
        /// read back through GetPollResults.
        /// </summary>
        private struct CallBackListElem
        {
            public PollDelegate del;
            public List<StateInfo> state;
        }

        /// <summary>
        /// occurred is read as bits by HandleDataFromPP: 0x2 raises every code in alarm, 0x1 raises
        /// error.
        /// </summary>
        public delegate void AlarmInfoReqDelegate(out byte occurred, out ErrAlarmCode error, out List<ErrAlarmCode> alarm);
        /// <summary>
        /// Wraps FormBase.Close so KillDyingForms can pass it to Invoke.
        /// </summary>
        private delegate void FormClose_delegate();
        public delegate void GeneralDelegate(object sender, GeneralEventData data);
        public delegate void LogExternalDelegate(string description, Priority prior);
        public delegate string LogInternalDelegate(string key, Priority prior);
        /// <summary>
        /// The float result is widened to double in DoPoll.
        /// </summary>
        public delegate float PollReqDelegate(PollType type, uint index);

        #endregion // Types


        /*===============================================================================
              Private und Public Methoden
         ===============================================================================*/

        #region Construction/Destruction

        /// <summary>
        /// Constructor of Input 
        /// </summary>
        protected Input()
        {
            // Every construction starts its own background poller thread running DoLoopTh; being a
            // background thread it does not keep the process alive.
            new Thread(DoLoopTh) {IsBackground = true, Name = "Poller"}.Start();
        }



        /// <summary>
        /// Destructor of Input
        /// </summary>
        ~Input()
        {
            // Only sets the stop flag; the poller leaves its loop at the start of its next cycle.
            StopPolling();
        }

        #endregion

        #region Singleton and Factory Method

        /// <summary>
        /// This object is a singleton due to the procedure. –>Design Pattern
        /// </summary>
        public static Input Exemplar()
        {
            // Created on the first call, which also starts the poller thread; later calls return
            // the same instance.
            if (null == m_exemplar)
            {
                m_exemplar = new Input();
            }
            return m_exemplar;
        }

        #endregion

        #region Polling

        /// <summary>
        /// Caller may read the values requested by the caller.
        /// To call this method is OPTIONAL. The changed values are always forwarded through the Delegate set
        /// </summary>
        /// <param name="caller"> The caller who has made the requests.</result>
        /// <returns> A List of the polled values requested by the given instance of an app entity, PollType and adress.</returns>  
        public List<StateInfo> GetPollResults(PollDelegate caller)
        {
            // The poller refills the list while the callbacks it started may read it.
            lock (m_callbackList)
            {
                // m_callbackList only holds delegates started in the latest cycle, so a delegate
                // whose values did not change then gets null, as does any call made between the
                // list being cleared and refilled in SendPollResult.
                for (int i = 0; i < m_callbackList.Count; i++)
                {
                    if (m_callbackList[i].del == caller)
                        return m_callbackList[i].state;
                }
            }

            return null;
        }



        /// <summary>
        /// Starts the loop in a thread
        /// </summary>
        private void DoLoopTh()
        {
            // Elapsed time is measured with the performance counter around each cycle so the sleep
            // only fills the rest of m_pollCycleTime.
            long qPerfFrequ = 1;  //= Counter ticks per second
            long startTicks = 0;  //= Counter value at the start of the cycle
            long endTicks = 0;    //= Counter value before sleeping
            Global.QueryPerformanceFrequency(ref qPerfFrequ);

            // m_endThread is checked only here, so a stop request takes effect after the current
            // cycle and its sleep.
            while (!m_endThread)
            {
                Global.QueryPerformanceCounter(ref startTicks);


                /***** HIER POLLEN***************************************************************************/

                PollList.cycMutex.WaitOne();


                // cycMutex is held from this copy until ReplaceWith, so a Register or DeRegister
                // call waits for the whole cycle and its edits are not overwritten by the
                // write-back.
                List<ListElem> pollListLocalCopyForThisCycle = new List<ListElem>(PollList.list);
                // Update polls the checked entries and marks changes with send; SendPollResult
                // reports and clears those marks; the write-back keeps the new values and
                // oldValues for the next comparison.
                Update(pollListLocalCopyForThisCycle);
                SendPollResult(pollListLocalCopyForThisCycle);
                PollList.ReplaceWith(pollListLocalCopyForThisCycle);
                PollList.cycMutex.ReleaseMutex();

                // refreshThread is the thread of the last delegate started in SendPollResult, so
                // only that callback is waited for before forms are closed; when no delegate was
                // started it still refers to an older thread, and Join on a finished thread
                // returns at once.
                if (refreshThread != null)
                    refreshThread.Join();

                KillDyingForms();

                /*****Sleep so long as the prefefined pollCycleTime is not over***********************/
                Global.QueryPerformanceCounter(ref endTicks);

                int diff = Convert.ToInt32((endTicks - startTicks) / qPerfFrequ);

                try
                {
                    // When the cycle took longer than m_pollCycleTime the argument becomes
                    // negative; Thread.Sleep rejects negative values other than -1 with
                    // ArgumentOutOfRangeException, which is rethrown below and ends the loop.
                    Thread.Sleep(m_pollCycleTime - diff);
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new ArgumentOutOfRangeException("dur",
                                                          "Elapsed cycle time bigger than preset cycle time");
                }
            }
        }



        /// <summary>
        /// Polling method.
        /// </summary>
        private double DoPoll(ref PollType type, ref uint adr)
        {
            // With several subscribers the multicast invocation calls each one and returns the
            // last one's result. type and adr are passed by ref but only read here.
            if (m_pollReqHandler != null)
                return m_pollReqHandler(type, adr);
            else
                return Double.NaN;
        }



        /// <summary>
        /// Polling-related
        /// </summary>
        /// <param name="tempList"></param>
        private void Update(List<ListElem> tempList)
        {
            // Only entries with check are polled, once each per cycle. A changed value is copied
            // into every entry with the same type and adr and marks them all for sending; an
            // unchanged value only fills entries that have no value yet. Example: A checks x, B
            // has just registered x with NaN; x polls 5 against oldValue 5, so B gets 5 and send,
            // and A stays unmarked.
            ListElem l = new ListElem(0), m = new ListElem(0);
            for (int i = 0; i < tempList.Count; i++)
            {
                if (tempList[i].check == true)
                {
                    l = tempList[i];
                    l.value = DoPoll(ref l.type, ref l.adr);
                    // NaN never equals anything, so a NaN on either side counts as a change: the
                    // first poll of a fresh entry is always reported, and an item that polls NaN
                    // (for instance with no provider) is reported in every cycle.
                    if ( l.value != l.oldValue)
                    {
                        // Includes j == i, so the checked entry's oldValue is updated too and the
                        // next cycle compares against the new value.
                        for (int j = 0; j < tempList.Count; j++)
                        {
                            if (tempList[j].type == tempList[i].type && tempList[j].adr == tempList[i].adr)
                            {
                                m = tempList[j];
                                m.send = true;
                                m.value = l.value;
                                m.oldValue = l.value;
                                tempList[j] = m;
                            }
                        }
                    }
                    else
                    {
                        // Entries still holding NaN were added by another delegate since this item
                        // was last polled; they receive the current value and are reported even
                        // though it did not change.
                        for (int j = 0; j < tempList.Count; j++)
                        {
                            if (tempList[j].type == tempList[i].type && tempList[j].adr == tempList[i].adr && double.IsNaN(tempList[j].value))
                            {
                                m = tempList[j];
                                m.value = l.value;
                                m.oldValue = m.value;
                                m.send = true;
                                tempList[j] = m;
                            }
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Polling-related
        /// </summary>
        /// <param name="tempList"></param>
        private void SendPollResult(List<ListElem> tempList)
        {
            // Results of the previous cycle are dropped first, so GetPollResults sees only this
            // cycle's entries.
            lock (m_callbackList)
                m_callbackList.Clear();

            // start is the index of the first entry of the delegate group being scanned;
            // getNewStateList records whether any entry in that group had send set.
            int start = 0;
            bool getNewStateList = false;
            bool bdeleg = false;
            List<StateInfo> states = new List<StateInfo>();
            StateInfo stateElem = new StateInfo();

            // Groups are runs of equal del, which holds because Register and DeRegister keep the
            // list sorted by SortOnHdl. Example: [A:x, A:y, B:z] with send only on A:y reports A
            // with both x and y, and B is not started.
            for (int i = 0; i < tempList.Count; i++)
            {
                // The flag is cleared in tempList, which DoLoopTh writes back, so each change is
                // reported only once.
                if (tempList[i].send == true)
                {
                    ListElem lTemp = tempList[i];
                    lTemp.send = false;
                    tempList[i] = lTemp;
                    getNewStateList = true;
                }

                // A group ends at the last entry or where the next entry belongs to another
                // delegate.
                if (i == tempList.Count - 1)
                {
                    bdeleg = true;
                }
                else if (tempList[i + 1].del != tempList[i].del)
                {
                    bdeleg = true;
                }
                else
                {
                    bdeleg = false;
                }

                if (bdeleg == true)
                {
                    if (getNewStateList == true)
                    {
                        // All entries of the group are reported, not only the changed ones, so the
                        // delegate gets a full set of its values.
                        for (int k = start; k <= i; k++)
                        {
                            stateElem.adr = tempList[k].adr;
                            stateElem.type = tempList[k].type;
                            stateElem.value = tempList[k].value;
                            states.Add(stateElem);
                        }
                        CallBackListElem CBElem = new CallBackListElem();
                        CBElem.del = tempList[start].del;
                        // A copy is stored because states is cleared and reused for the next
                        // group.
                        CBElem.state = new List<StateInfo>(states);
                        lock (m_callbackList)
                            m_callbackList.Add(CBElem);
                        if (null != tempList[start].del)
                        {
                            // Each reported delegate runs on a new thread, so a slow handler does
                            // not hold up reporting of the others; refreshThread is overwritten
                            // each time.
                            refreshThread = new Thread(tempList[start].del.Invoke);
                            refreshThread.Name = tempList[start].del.ToString();
                            refreshThread.Start();
                        }
                        states.Clear();
                        getNewStateList = false;
                    }
                    // The next group begins after this entry, whether or not this group was
                    // reported.
                    start = (i + 1);
                }
            }
        }



        /// <summary>
        /// Polling-related
        /// </summary>
        private void KillDyingForms()
        {
            // The pending forms are taken under the lock and closed after it is released, so a
            // CloseFormRequest on a form's UI thread during a close does not wait on the poller;
            // a form it adds is closed in the next cycle.
            List<FormBase> dyingForms;
            lock (m_objClosingLock)
            {
                dyingForms = new List<FormBase>(m_FormsToCloseList);
                m_FormsToCloseList.Clear();
            }
            foreach (FormBase ff in dyingForms)
            {
                // Invoke runs Close on the form's own UI thread and waits for it to finish.
                FormClose_delegate fcd = new FormClose_delegate(ff.Close);
                ff.Invoke(fcd);
            }
        }



        /// <summary>
        /// Compares List- ListElem objects by their delegates to sort them.
        /// </summary>
        /// <param name="a"> First object to compare</param>
        /// <param name="b"> Second object to compare</param>
        /// <returns>Clear criterion which object is "greater" than the other </returns>
        private int SortOnHdl(ListElem a, ListElem b)
        {
            // Entries are ordered by delegate hash code, then target object and method, so runs
            // of the same delegate end up adjacent; the order between delegates carries no meaning.
            if (a.del == b.del)
            {
                return 0;
            }

            // Different delegates can share a hash code (the delegate type's, on some runtimes);
            // the last branch orders those by target object and method.
            if (a.del.GetHashCode() > b.del.GetHashCode())
            {
                return 1;
            }
            else if (a.del.GetHashCode() < b.del.GetHashCode())
            {
                return -1;
            }
            else
            {
                // RuntimeHelpers.GetHashCode gives the identity hash of the target, ignoring any
                // override, and 0 for the null target of a static method.
                int byTarget = RuntimeHelpers.GetHashCode(a.del.Target).CompareTo(RuntimeHelpers.GetHashCode(b.del.Target));
                if (byTarget != 0)
                    return byTarget;
                // With the same target, the method handle's pointer value decides, giving
                // different methods on one object a stable order.
                return a.del.Method.MethodHandle.Value.ToInt64().CompareTo(b.del.Method.MethodHandle.Value.ToInt64());
            }
        }


        #endregion // Polling

        #region Add/Remove Listener/Provider

        // Raised with general data and messages for the applications.
        public event GeneralDelegate SendingGeneralData
        {
            // Synchronized makes each add and remove lock on the instance, so concurrent
            // subscriptions do not lose each other's changes to the combined delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_generalDataHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_generalDataHandler -= value; }
        }

        // Asked for the current error and alarm codes.
        public event AlarmInfoReqDelegate AlarmErrInfoReqEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_alarmInfoReqHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_alarmInfoReqHandler -= value; }
        }

        // Asked for the current value of a polled item.
        public event PollReqDelegate PollingEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_pollReqHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_pollReqHandler -= value; }
        }


        /// <summary>
        /// Adds an entry for each target that hdl does not already watch and writes the sorted list
        /// back under cycMutex; targets is only read. Example: B registers x while A already
        /// watches x, so B's entry is added with check false, and in the next cycle Update gives it
        /// x's current value and reports it to B.
        /// </summary>
        public void Register(PollDelegate hdl, ref List<StateInfo> targets)
        {
            if (hdl == null)
                throw new ArgumentNullException("PollDelegate must not be null");

            PollList.cycMutex.WaitOne();

            List<ListElem> pollListLocalCopyForThisRegistration = new List<ListElem>(PollList.list);
            for (int i = 0; i < targets.Count; i++)
            {
                bool found = false;
                bool set = false;
                for (int j = 0; j < pollListLocalCopyForThisRegistration.Count; j++)
                {
                    if (pollListLocalCopyForThisRegistration[j].type == targets[i].type && pollListLocalCopyForThisRegistration[j].adr == targets[i].adr)
                    {
                        found = true;
                        // An existing entry of the same delegate for this item makes the target a
                        // duplicate, and nothing is added for it.
                        if (pollListLocalCopyForThisRegistration[j].del == hdl)
                        {
                            set = true;
                            break;
                        }
                    }
                }
                if (!set)
                {
                    ListElem lst = new ListElem(0);
                    lst.del = hdl;
                    lst.type = targets[i].type;
                    lst.adr = targets[i].adr;
                    // Only the first entry of an item polls it; later subscribers get copies of
                    // its value.
                    if (!found)
                        lst.check = true;

                    pollListLocalCopyForThisRegistration.Add(lst);
                }
            }

            // Sorting puts this delegate's entries next to each other, which SendPollResult needs
            // for grouping.
            pollListLocalCopyForThisRegistration.Sort(new Comparison<ListElem>(this.SortOnHdl));

            PollList.ReplaceWith(pollListLocalCopyForThisRegistration);
            PollList.cycMutex.ReleaseMutex();
        }


        /// <summary>
        /// Removes hdl's entries for the given items, or all of its entries when items is empty,
        /// and writes the list back under cycMutex. Each element of items removes at most one
        /// entry. If any item is not found, the exception leaves the stored list unchanged, because
        /// only the local copy was edited.
        /// </summary>
        public void DeRegister(PollDelegate hdl, ref List<StateInfo> items)
        {
            if (hdl == null)
                throw new ArgumentNullException("PollDelegate must not be null");

            // The copy is shrunk as items are matched, so the caller's list stays untouched.
            List<StateInfo> itemsCopy = new List<StateInfo>(items);

            PollList.cycMutex.WaitOne();

            List<ListElem> pollListLocalCopyForThisDeRegistration =
                new List<ListElem>(PollList.list);

            bool deregisterAll = false;

            if (itemsCopy.Count == 0)
                deregisterAll = true;

            for (int i = 0; i < pollListLocalCopyForThisDeRegistration.Count; i++)
            {
                bool found = false;

                if (pollListLocalCopyForThisDeRegistration[i].del == hdl)
                {
                    if (deregisterAll)
                    {
                        found = true;
                    }
                    else
                    {
                        for (int j = 0; j < itemsCopy.Count; j++)
                        {
                            if (pollListLocalCopyForThisDeRegistration[i].type == itemsCopy[j].type && pollListLocalCopyForThisDeRegistration[i].adr == itemsCopy[j].adr)
                            {
                                found = true;
                                itemsCopy.RemoveAt(j);
                                break;
                            }
                        }
                    }
                }

                if (found)
                {
                    // If the removed entry was the one polling the item, the first entry of
                    // another delegate for that item takes over; Update gives all entries of an
                    // item the same value and oldValue, so the takeover normally causes no extra
                    // report.
                    if (pollListLocalCopyForThisDeRegistration[i].check == true)
                    {
                        for (int j = 0; j < pollListLocalCopyForThisDeRegistration.Count; j++)
                        {
                            if (pollListLocalCopyForThisDeRegistration[j].del != hdl)
                            {
                                if (pollListLocalCopyForThisDeRegistration[j].adr == pollListLocalCopyForThisDeRegistration[i].adr && pollListLocalCopyForThisDeRegistration[j].type == pollListLocalCopyForThisDeRegistration[i].type)
                                {
                                    ListElem l = pollListLocalCopyForThisDeRegistration[j];
                                    l.check = true;
                                    pollListLocalCopyForThisDeRegistration[j] = l;
                                    break;
                                }
                            }
                        }
                    }

                    // i is stepped back so the entry that moved into position i is examined too.
                    pollListLocalCopyForThisDeRegistration.RemoveAt(i);
                    i--;
                }

                // Once every requested item is matched the scan stops; with deregisterAll it runs
                // to the end.
                if (itemsCopy.Count == 0 && !deregisterAll)
                {
                    break;
                }
            }

            // The mutex is released before throwing, since this thread would otherwise keep it.
            // Example: items [x, y] while hdl watches only x, so x is matched, y is left over and
            // the call throws.
            if (itemsCopy.Count != 0)
            {
                PollList.cycMutex.ReleaseMutex();
                throw new ArgumentException("Not all items found!");
            }


            pollListLocalCopyForThisDeRegistration.Sort(new Comparison<ListElem>(this.SortOnHdl));

            PollList.ReplaceWith(pollListLocalCopyForThisDeRegistration);
            PollList.cycMutex.ReleaseMutex();
        }


        /// <summary>
        /// Passes an empty list, which DeRegister reads as removing every entry of hdl; for an
        /// unregistered hdl this changes nothing.
        /// </summary>
        public void DeRegister(PollDelegate hdl)
        {
            if (hdl == null)
                throw new ArgumentNullException("PollDelegate must not be null");

            List<StateInfo> tList = new List<StateInfo>();
            DeRegister(hdl, ref tList);
        }

        #endregion // Poll Register/DeRegister

        #region RequestMethods

        /// <summary>
        /// Informs the "manager" of the OGs that a certain OG created a FormBase instance that should be closed.
        /// </summary>
        /// <param name="formToClose"> The FormBase instance that should be closed.</param>
        public void CloseFormRequest (FormBase formToClose)
        {
            // Only queues the form; the poller closes it in KillDyingForms at the end of a cycle,
            // after waiting on refreshThread.
            lock (m_objClosingLock)
            {
                m_FormsToCloseList.Add(formToClose);
            }
        }



        /// <summary>
        /// Stops the loop thread of the polling operation.
        /// </summary>
        public void StopPolling()
        {
            // Nothing in this class restarts the loop once it has ended.
            m_endThread = true;
        }



        /// <summary>
        /// Sets the time of waiting / time between two poll cycles.
        /// </summary>
        /// <param name="time"> The time of waiting / time between two poll cycles.</result>
        public void SetPollCycleTime(Int32 time)
        {
            // Takes effect at the next sleep; no range is enforced, and a value below the time a
            // cycle takes leads to the ArgumentOutOfRangeException in DoLoopTh.
            m_pollCycleTime = time;
        }
        #endregion // RequestMethods

        #region HandleDataMethods

        /// <summary>
        /// Analyzes and handles data from the PP to send / write (further) messages.
        /// </summary>
        /// <param name="recvData"> The data from the PP to send / write (further) messages.</param>
        public void HandleDataFromPP(MessageDataFromPP recvData)
        {
            // One GeneralEventData is filled per message, carrying the PP's code, and raised
            // through SendingGeneralData; COMMON_ERR_CMD and MANICODE_TBL_CMD may raise it several
            // times with new contents each time.
            GeneralEventData generalDataFromPP = new GeneralEventData();
            generalDataFromPP.code = recvData.code;

            switch (recvData.code)
            {
                case (int)MsgCodes.COMMON_ERR_CMD:
                    byte numOfErrmsg = 0;
                    ErrAlarmCode alarmcode;
                    alarmcode.code = 0;
                    alarmcode.subCode = 0;
                    List<ErrAlarmCode> subCode = new List<ErrAlarmCode>();

                    // Without an alarm handler numOfErrmsg stays 0 and nothing is raised; with
                    // several handlers the out values of the last one remain.
                    if (m_alarmInfoReqHandler != null)
                        m_alarmInfoReqHandler(out numOfErrmsg, out alarmcode, out subCode);

                    // Bit 0x2 raises every alarm separately as [code, subCode] with
                    // Priority.super; bit 0x1 below then raises the single error with
                    // Priority.hoch. Example: numOfErrmsg 3 with two alarms raises three events,
                    // the alarms first.
                    if ((numOfErrmsg & 0x2) == 0x2)
                    {
                        for (int alarm = 0; alarm < subCode.Count; alarm++)
                        {
                            generalDataFromPP.data = new float[2];
                            generalDataFromPP.data[0] = subCode[alarm].code;
                            generalDataFromPP.data[1] = subCode[alarm].subCode;
                            generalDataFromPP.isText = false;
                            generalDataFromPP.priority = Priority.super;

                            if (m_generalDataHandler != null)
                                m_generalDataHandler(this, generalDataFromPP);
                        }
                    }


                    if ((numOfErrmsg & 0x1) == 0x1)
                    {
                        generalDataFromPP.data = new float[2];
                        generalDataFromPP.data[0] = alarmcode.code;
                        generalDataFromPP.data[1] = alarmcode.subCode;
                        generalDataFromPP.isText = false;
                        generalDataFromPP.priority = Priority.hoch;

                        if (m_generalDataHandler != null)
                            m_generalDataHandler(this, generalDataFromPP);
                    }

                    break;
                                
                case (int)MsgCodes.STATUS_CMD:
                    generalDataFromPP.isText = false;
                    // The numeric values are copied into a new array for the handlers.
                    generalDataFromPP.data = new float[recvData.numeric.Length];
                    recvData.numeric.CopyTo(generalDataFromPP.data, 0);
                    generalDataFromPP.priority = Priority.mittel;

                    if (m_generalDataHandler != null)
                        m_generalDataHandler(this, generalDataFromPP);

                    // After the status values are sent, the status flags may raise extra text
                    // events.
                    AnalyzeAndHandleStatusData(recvData);

                    break;
                                
                case (int)MsgCodes.MANICODE_TBL_CMD:
                    // numeric[0] holds the number of entries in msg; each code and text is raised
                    // as its own text event.
                    for (int msg = 0; msg < recvData.numeric[0]; msg++)
                    {
                        generalDataFromPP.isText = true;
                        generalDataFromPP.priority = Priority.mittel;
                        generalDataFromPP.data = new float[1];
                        generalDataFromPP.data[0] = recvData.msg[msg].code;
                        generalDataFromPP.text = recvData.msg[msg].text;

                        if(m_generalDataHandler != null)
                            m_generalDataHandler(this, generalDataFromPP);
                    }

                    break;

                // Sends numeric[0] together with the first message text.
                case (int)MsgCodes.ERR_MSG_SAO_CMD:
                    generalDataFromPP.data = new float[1];
                    generalDataFromPP.data[0] = recvData.numeric[0];
                    generalDataFromPP.isText = false;
                    generalDataFromPP.priority = Priority.niedrig;
                    generalDataFromPP.text = recvData.msg[0].text;
                    if (m_generalDataHandler != null)
                        m_generalDataHandler(this, generalDataFromPP);

                    break;

                case (int)MsgCodes.OPUP_STATE_SAO_CMD:

                    // Only numeric[0] is forwarded, at low priority.
                    generalDataFromPP.data = new float[1];
                    generalDataFromPP.data[0] = recvData.numeric[0];
                    generalDataFromPP.isText = false;
                    generalDataFromPP.priority = Priority.niedrig;

                    if (m_generalDataHandler != null)
                        m_generalDataHandler(this, generalDataFromPP);

                    break;

                case (int)MsgCodes.COMMON_STATE_CMD:
                    generalDataFromPP.data = new float[1];
                    generalDataFromPP.data[0] = recvData.numeric[0];
                    generalDataFromPP.isText = false;
                    generalDataFromPP.priority = Priority.niedrig;

                    if (m_generalDataHandler != null)
                        m_generalDataHandler(this, generalDataFromPP);

                    break;
                                
                // Only the first message text is set; data is left as the new GeneralEventData
                // holds it.
                case (int)MsgCodes.COMMON_MSG_CMD:
                    generalDataFromPP.isText = false;
                    generalDataFromPP.priority = Priority.niedrig;
                    generalDataFromPP.text = recvData.msg[0].text;

                    if (m_generalDataHandler != null)
                        m_generalDataHandler(this, generalDataFromPP);

                    break;

                default:
                    // Any other code throws; the message shows it in hex, so code 26 appears as
                    // 0x1a.
                    throw new NotImplementedException("\nHandling of messages with code 0x" + String.Format("{0:x}", recvData.code) + " not implemented.");
            }
        }



        /// <summary>
        /// Handles data from an application, which sent an general event.
        /// </summary>
        /// <param name="data"> The GeneralEventData with the code, the text or if the text is in a language file, the key in the language file and it's priority. </param>
        public void HandleDataFromApplication (GeneralEventData data)
        {
            // Only application-origin data passes; AnalyzeAndHandleStatusData sends the texts it
            // builds through this method with that code.
            if(data.code != (int)MsgCodes.GEN_ORIGIN_APPLICATION)
                throw new ArgumentException("\nOnly data with ORIGIN_APPLICATION allowed.");

            if (m_generalDataHandler != null)
                m_generalDataHandler(this, data);
        }


        /// <summary>
        /// Reads three flag positions of a STATUS_CMD numeric array (3, 4 and 9, as marked below);
        /// each flag equal to 1 raises one text event for the mode found at the position given by
        /// the matching enum.
        /// </summary>
        private void AnalyzeAndHandleStatusData (MessageDataFromPP recvData)
        {
            if (recvData.code != (int)MsgCodes.STATUS_CMD)
                throw new ArgumentException ("\nThis Function can only handle STATUS_CMD-Data.");

            // An unknown mode code gives an empty text.
            string text = "";

            //Security Ch2
            if (recvData.numeric[3] == 1)
            {
                // isInLanguageFile is false, so the text is passed as written and not as a
                // language key.
                GeneralEventData GEDSecurity = new GeneralEventData();
                GEDSecurity.code = (int)MsgCodes.GEN_ORIGIN_APPLICATION;
                GEDSecurity.isInLanguageFile = false;
                GEDSecurity.isText = true;
                GEDSecurity.priority = Priority.mittel;

                int numericPosSecurity = (int)StatusNumericPositions.SAFTY_CH2;

                switch (recvData.numeric[numericPosSecurity])
                {
                    case (int)SecurityModeCH2.OPERATION : text = "SecurityCh2Op."; break;
                    case (int)SecurityModeCH2.EDIT:		  text = "SecurityCh2Edit."; break;
                    case (int)SecurityModeCH2.MANAGEMENT: text = "SecurityCh2Mng."; break;
                    case (int)SecurityModeCH2.MAINTENANCE:text = "SecurityCh2Mk."; break;
                    // default leaves text as it was; since this block runs first, it is still the
                    // empty initial value.
                    default: break;
                }

                GEDSecurity.text = text;

                HandleDataFromApplication(GEDSecurity);
            }

            //Cyc Ch2
            if (recvData.numeric[4] == 1)
            {
                GeneralEventData GEDCycCh2 = new GeneralEventData();
                GEDCycCh2.code = (int)MsgCodes.GEN_ORIGIN_APPLICATION;
                GEDCycCh2.isText = true;
                GEDCycCh2.isInLanguageFile = false;
                GEDCycCh2.priority = Priority.mittel;

                int numericPosCyc = (int)CyclePositionsAndCodes.CYC_CH2;

                switch (recvData.numeric[numericPosCyc])
                {
                    case (int)CycModeCH2.AUTO: text = "CycCh2Auto."; break;
                    case (int)CycModeCH2.CYCLE: text = "CycCh2Cycle."; break;
                    case (int)CycModeCH2.STEP: text = "CycCh2Step."; break;
                    default: text = ""; break;
                }

                GEDCycCh2.text = text;

                HandleDataFromApplication(GEDCycCh2);

            }

            //Play/Teach Ch2
            if (recvData.numeric[9] == 1)
            {
                GeneralEventData GEDOpLoc = new GeneralEventData();
                GEDOpLoc.code = (int)MsgCodes.GEN_ORIGIN_APPLICATION;
                GEDOpLoc.isText = true;
                GEDOpLoc.isInLanguageFile = false;
                GEDOpLoc.priority = Priority.mittel;

                int numericPosLocop = (int)LocALocBPositionsAndCodes.LOCOP_CH2;
                switch (recvData.numeric[numericPosLocop])
                {
                    // Both play codes give the Play text; the three call and teach codes give the
                    // Teach text.
                    case (int)LocALocBCodes.AUTO_PLAY_A:
                    case (int)LocALocBCodes.AUTO_PLAY_B: text = "Ch2Play."; break;
                    case (int)LocALocBCodes.AUTO_CALL_B: text = "Ch2Teach."; break;
                    case (int)LocALocBCodes.TEACH_PLAY_B: text = "Ch2Teach."; break;
                    case (int)LocALocBCodes.TEACH_CALL_B: text = "Ch2Teach."; break;
                    default: text = ""; break;
                                
                }

                GEDOpLoc.text = text;

                HandleDataFromApplication(GEDOpLoc);
            }
        }

        #endregion // HandleDataMethods
    }
}
