/*
 * Base for the app tests: each test instance gets fresh devices, a non-running Radio set as
 * Radio.Default so app code using that static sees it, and a container built from the app's
 * registrations with a logger that records into Logged. Because Radio.Default is static and
 * replaced by every test, the assembly runs its tests one at a time. Work posted to the
 * synchronization context runs only while Pump runs the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using BluetoothLERadio;
using Prism.Events;
using Prism.Logging;
using Prism.Modularity;
using QuateRix.BluetoothLE.Controllers;
using QuateRix.BluetoothLE.Models;
using QuateRix.BluetoothLE.Verasense.Models;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuateRix.BluetoothLE.DiagnosisApp.Tests
{
    /// <summary>
    /// Joins the app as its Bootstrapper does (its own ConfigureContainer), on a test thread whose
    /// dispatcher stands in for the UI thread, with a quiet radio that only the test drives.
    /// </summary>
    public abstract class AppTest
    {
        protected readonly VerasenseSensor SensorA = new VerasenseSensor(0xC82B96104A01, "Verasense");
        protected readonly VerasenseSensor SensorB = new VerasenseSensor(0xC82B96104A02, "Verasense");
        protected readonly RadioDevice Band = new RadioDevice(0x5CF3708E21B7, "Heart Rate Band");
        protected readonly Radio Radio;
        /// <summary>
        /// RecordingLogger adds entries under a lock on this same list.
        /// </summary>
        protected readonly List<KeyValuePair<string, Category>> Logged = new List<KeyValuePair<string, Category>>();
        protected readonly IUnityContainer Container;

        protected AppTest()
        {
            // Set before anything else, so code that posts to SynchronizationContext.Current,
            // including awaits that resume on a captured context, is queued on this thread's
            // dispatcher.
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext());
            // Not running: no thread advertises or sends packets, so only the test's Add, Remove
            // and Notify calls drive it.
            Radio = Radio.Default = new Radio(false, SensorA, SensorB, Band);
            Container = new AppContainer(new RecordingLogger(Logged)).Container;
        }

        protected IEventAggregator Events => Container.Resolve<IEventAggregator>();

        protected T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// Blocks the test thread on Result; the timeout is in milliseconds.
        /// </summary>
        protected ConnectResult<VerasenseDevice> Connect(RadioDevice device, int timeout)
        {
            return Resolve<IDeviceController<VerasenseDevice>>().ConnectAsync(new BluetoothLEDeviceDisplay(device), timeout).Result;
        }

        /// <summary>
        /// ConnectedDevice is null when the connect fails within 2 s.
        /// </summary>
        protected VerasenseDevice Connect(RadioDevice device) => Connect(device, 2000).ConnectedDevice;

        /// <summary>Runs the dispatcher until the condition holds or the time is up; returns the condition.</summary>
        protected static bool Pump(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var frame = new DispatcherFrame();
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(5) };
            // Every 5 ms the tick ends the frame once the condition holds or the deadline has
            // passed, so Pump(() => false, 100) just runs queued dispatcher work for about 100 ms.
            timer.Tick += (s, e) => frame.Continue = !condition() && DateTime.UtcNow < deadline;
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
            // Checked once more after the frame ends, so the result is the condition's state now,
            // not at the last tick.
            return condition();
        }

        /// <summary>
        /// Sets Logger, ModuleCatalog and Container itself and calls only ConfigureContainer, never
        /// Run, so no shell window is created.
        /// </summary>
        private class AppContainer : Bootstrapper
        {
            public AppContainer(ILoggerFacade logger)
            {
                Logger = logger;
                ModuleCatalog = new ModuleCatalog();
                Container = new UnityContainer();
                ConfigureContainer();
            }
        }

        private class RecordingLogger : ILoggerFacade
        {
            private readonly List<KeyValuePair<string, Category>> logged;

            public RecordingLogger(List<KeyValuePair<string, Category>> logged)
            {
                this.logged = logged;
            }

            public void Log(string message, Category category, Priority priority)
            {
                // Priority is dropped; only message and category are kept.
                lock (logged) logged.Add(new KeyValuePair<string, Category>(message, category));
            }
        }

        private class DispatcherContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            public override void Post(SendOrPostCallback d, object state) => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => d(state)));

            // Mono's Dispatcher.Invoke from another thread runs the callback but never returns: wait for it here.
            public override void Send(SendOrPostCallback d, object state)
            {
                // On the dispatcher's own thread the callback runs inline, since waiting there for
                // a queued call would never end.
                if (dispatcher.Thread == Thread.CurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    // The finally sets done even when the callback throws, so the sender is not
                    // left waiting; a Send from another thread still blocks until the test thread
                    // pumps the dispatcher.
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }
        }
    }
}
