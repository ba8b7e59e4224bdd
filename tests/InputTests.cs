/*
 * Exercises Input's polling: an application registers a PollDelegate for typed addresses, the
 * poller reads them and calls the delegate back, and the delegate fetches its values with
 * GetPollResults. All tests here use the one shared Sdk fixture, so they work on different
 * addresses and deregister at the end to leave the shared poller as they found it. Watcher records
 * each callback's results under a lock because the callbacks and the test read Calls from
 * different threads. The last tests cover the poll cycle time on a poller of their own and closing
 * forms across UI threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorbeVel.PP_SDK;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the one Sdk fixture with the other SDK test classes; xUnit also runs classes of one
    /// collection one after another.
    /// </summary>
    [Collection("SDK")]
    public class InputTests
    {
        private readonly Sdk sdk;
        private readonly Input input;

        public InputTests(Sdk sdk)
        {
            this.sdk = sdk;
            input = sdk.Input;
        }

        /// <summary>An application's watcher: keeps what GetPollResults gives it at each call.</summary>
        private class Watcher
        {
            /// <summary>
            /// One entry per callback, in arrival order, each holding the results fetched during
            /// that callback.
            /// </summary>
            public readonly List<StateInfo[]> Calls = new List<StateInfo[]>();
            public readonly PollDelegate Poll;
            private readonly Input input;

            public Watcher(Input input)
            {
                this.input = input;
                // Poll is created once, so the same delegate is registered, handed to
                // GetPollResults and deregistered.
                Poll = Called;
            }

            private void Called()
            {
                lock (Calls)
                    Calls.Add(input.GetPollResults(Poll).ToArray());
            }

            public int Count
            {
                get { lock (Calls) return Calls.Count; }
            }

            /// <summary>The values of call number n, once it came.</summary>
            public double[] Values(int n)
            {
                // Waits up to about two seconds (100 × 20 ms) for call n; if it never comes,
                // Calls[n] throws and the test fails.
                for (int i = 0; i < 100 && Count <= n; i++)
                    Thread.Sleep(20);
                lock (Calls)
                    return Calls[n].OrderBy(s => s.adr).Select(s => s.value).ToArray();
            }

            /// <summary>True when no call came beyond those already counted for half a second.</summary>
            public bool Quiet(int count)
            {
                Thread.Sleep(500);
                // Count is read after the wait, so any call arriving during it makes this false.
                return Count == count;
            }
        }

        private static List<StateInfo> Items(PollType type, params uint[] addresses)
        {
            // Only type and address are set on each item.
            return addresses.Select(a => new StateInfo { type = type, adr = a }).ToList();
        }

        private void Register(Watcher watcher, List<StateInfo> items)
        {
            // Register takes the list by ref; passing the parameter keeps the caller's variable
            // untouched.
            input.Register(watcher.Poll, ref items);
        }

        private void DeRegister(Watcher watcher, List<StateInfo> items)
        {
            input.DeRegister(watcher.Poll, ref items);
        }

        [Fact]
        public void WatcherGetsAllItsValuesAndLaterChanges()
        {
            // The values are written before registering, so the first call must bring both current
            // values and not only changes.
            sdk.Pp.Write(PollType.D, 10, 11);
            sdk.Pp.Write(PollType.D, 11, -22);
            Watcher watcher = new Watcher(input);
            Register(watcher, Items(PollType.D, 10, 11));
            Assert.Equal(new double[] { 11, -22 }, watcher.Values(0));
            // After the first call nothing more may come while the values stay the same.
            Assert.True(watcher.Quiet(1));
            sdk.Pp.Write(PollType.D, 10, 33);
            // A change at one address brings a call with every registered value, the unchanged -22
            // included.
            Assert.Equal(new double[] { 33, -22 }, watcher.Values(1));
            // DeRegister without a list removes the watcher with all its items.
            input.DeRegister(watcher.Poll);
        }

        [Fact]
        public void SecondWatcherOfTheSameAddressAlsoGetsIt()
        {
            sdk.Pp.Write(PollType.D, 20, 5);
            Watcher first = new Watcher(input), second = new Watcher(input);
            Register(first, Items(PollType.D, 20));
            Assert.Equal(new double[] { 5 }, first.Values(0));
            // The second watcher registers while the address is already polled and still gets its
            // current value at once.
            Register(second, Items(PollType.D, 20));
            Assert.Equal(new double[] { 5 }, second.Values(0));
            sdk.Pp.Write(PollType.D, 20, 6);
            Assert.Equal(new double[] { 6 }, first.Values(1));
            Assert.Equal(new double[] { 6 }, second.Values(1));
            input.DeRegister(first.Poll);
            sdk.Pp.Write(PollType.D, 20, 7);
            Assert.Equal(new double[] { 7 }, second.Values(2));
            // Once deregistered, the first watcher got no third call though the value changed to
            // 7.
            Assert.Equal(2, first.Count);
            input.DeRegister(second.Poll);
        }

        [Fact]
        public void DeRegisterRemovesSomeItemsAllItemsOrRefusesUnknownOnes()
        {
            Watcher watcher = new Watcher(input);
            Register(watcher, Items(PollType.D, 30, 31));
            watcher.Values(0);
            // Removing 31 alone leaves 30 watched: a write to 31 brings no call, a write to 30 a
            // call with only its value.
            DeRegister(watcher, Items(PollType.D, 31));
            sdk.Pp.Write(PollType.D, 31, 1);
            Assert.True(watcher.Quiet(1));
            sdk.Pp.Write(PollType.D, 30, 2);
            Assert.Equal(new double[] { 2 }, watcher.Values(1));

            // A list with one unknown address (32) throws ArgumentException and removes nothing,
            // so 30 is still reported afterwards.
            Assert.Throws<ArgumentException>(() => DeRegister(watcher, Items(PollType.D, 30, 32)));
            sdk.Pp.Write(PollType.D, 30, 3);
            Assert.Equal(new double[] { 3 }, watcher.Values(2));

            // An empty list stops every report for this watcher, as the quiet check after the
            // write to 30 shows.
            DeRegister(watcher, new List<StateInfo>());
            sdk.Pp.Write(PollType.D, 30, 4);
            Assert.True(watcher.Quiet(3));
        }

        /// <summary>
        /// Deriving gives this test an Input of its own besides the shared one from Exemplar.
        /// </summary>
        private class OwnPoller : Input
        {
        }

        [Fact]
        public void CycleTimeSetsThePaceAndStopPollingEndsIt()
        {
            // A poller of its own, so that the shared one keeps running for the other tests.
            Input poller = new OwnPoller();
            int polls = 0;
            // Counts each read the new poller asks for; Interlocked because the handler and the
            // test run on different threads.
            poller.PollingEvent += (type, index) =>
            {
                Interlocked.Increment(ref polls);
                return 0;
            };
            PollDelegate watcher = () => { };
            List<StateInfo> items = Items(PollType.D, 40);
            // The item is registered on the shared input, while the reads are counted on the new
            // poller's PollingEvent.
            input.Register(watcher, ref items);
            Thread.Sleep(1000);
            int fast = polls;
            poller.SetPollCycleTime(400);
            // The 200 ms pause lets a cycle already under way end before the slow count starts.
            Thread.Sleep(200);
            int start = polls;
            Thread.Sleep(1000);
            int slow = polls - start;
            // Before SetPollCycleTime 5 to 11 reads per second are expected; with 400 ms cycles,
            // about 2.5 per second, hence the range 1 to 4.
            Assert.InRange(fast, 5, 11);
            Assert.InRange(slow, 1, 4);

            poller.StopPolling();
            // The first half second lets a read in progress end; after it the count must not rise
            // for a full second.
            Thread.Sleep(500);
            int stopped = polls;
            Thread.Sleep(1000);
            Assert.Equal(stopped, polls);
            input.DeRegister(watcher);
        }

        [Fact]
        public void CloseFormRequestClosesTheFormOnItsOwnThread()
        {
            FormBase form = new FormBase(), second = new FormBase();
            // Closing the first form asks, on its own thread, to close the second one as well.
            form.FormClosing += (sender, e) => input.CloseFormRequest(second);
            // Both forms run their own message loops, so each close request has to cross threads.
            Thread ui = Sdk.ShowOnOwnThread(form, f => Application.Run(f));
            Thread secondUi = Sdk.ShowOnOwnThread(second, f => Application.Run(f));
            // Asked from the test thread; the joins show both message loops ended within two
            // seconds, the second one through the request made in FormClosing.
            input.CloseFormRequest(form);
            Assert.True(ui.Join(2000));
            Assert.True(form.IsDisposed);
            Assert.True(secondUi.Join(2000));
        }
    }
}
