/*
 * Wraps an angle measurer as a shared event-based sensor of doubles. The constructor pins a
 * delegate to OnAngleMeasurementUpdated with a GCHandle and hands that delegate to the measurer,
 * which uses it to push readings on to ValueChanged subscribers. Connect retries the measurer's
 * connection under a lock until it succeeds or the attempts run out. Value instead polls the
 * measurer directly. Disposal releases the pinned delegate handle.
 */
namespace Tobii.EyeX.Components.Maverick
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using Tobii.EyeX.Common;
    using Tobii.EyeX.Common.Extensions;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;
  
    [Export(typeof(IEventBasedSensor<double>))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AngleDataSensor : DisposableBase, IEventBasedSensor<double>
    {
        private readonly AngleMeasurer _angleMeasurer;

        /// <summary>
        /// Set only inside Connect while holding _lock; once true, later Connect calls return at
        /// once. IsConnected reads it without the lock.
        /// </summary>
        private bool _angleMeasurerConnected;

        private readonly object _lock = new object();

        /// <summary>
        /// Keeps the delegate given to AngleMeasurer reachable until DisposeNativeResources frees
        /// it.
        /// </summary>
        private GCHandle _callbackHandle;

        public AngleDataSensor()
        {
            AngleMeasurer.AngleUpdatedCallback callback;

            try
            {
                callback = OnAngleMeasurementUpdated;
                _callbackHandle = GCHandle.Alloc(callback); // Required so that the callback is not garbage collected
            }
            catch (Exception e)
            {
                throw new Exception("Unable to allocate callback", e);
            }

            try
            {
                // The same delegate instance that was pinned is passed in, so the handle and the
                // measurer refer to one object.
                _angleMeasurer = new AngleMeasurer(callback);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create angle measurer due to an error:" + e.Message, e);
            }
        }              

        public void Connect(int maxConnectionAttempts, int timeOutMs)
        {
            lock (_lock)
            {
                if (_angleMeasurerConnected)
                {
                    return;
                }

                Exception lastException = null;

                int attempt = 0;
                StringBuilder stateBuilder = new StringBuilder(0);

                // Pre-increment counts attempts from 1 to maxConnectionAttempts, so a max of 3
                // allows attempts 1, 2 and 3. With zero or a negative max the loop never runs, and
                // nothing is thrown.
                while (!_angleMeasurerConnected && ++attempt <= maxConnectionAttempts)
                {
                    try
                    {
                        _angleMeasurerConnected = _angleMeasurer.Connect();

                        if (_angleMeasurerConnected)
                        {
                            return;
                        }
                    }
                    catch(Exception e)
                    {
                        if (stateBuilder.Length > 0)
                        {
                            stateBuilder.Append("\n");
                        }
                        stateBuilder.Append("#" + attempt + " attempt to connect to angle measurer failed: " + e);

                        lastException = e;
                    }                    

                    // Runs after every failed attempt, including the last, and runs while _lock is
                    // still held, so concurrent Connect callers wait.
                    Thread.Sleep(timeOutMs);
                }

                // Throws only if at least one attempt threw. If every attempt just returned false,
                // Connect returns quietly and IsConnected stays false. The message lists each
                // failed attempt on its own line, and the inner exception is the last one caught.
                if (lastException != null)
                {
                    throw new IOException("Failed to connected to sensor:\n" + stateBuilder.ToString(), lastException);
                }

            }
        }

        public bool IsConnected()
        {
            return _angleMeasurerConnected;
        }

        public event Action<double> ValueChanged;

        public double Value
        {
            get
            {
                // Read from the measurer on each access, whether or not Connect has succeeded.
                return _angleMeasurer.GetAngleInDegrees();
            }
        }

        private void OnAngleMeasurementUpdated(double angleInDegrees)
        {
            // Copying to a local first means an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            var valueChanged = ValueChanged;
            if (valueChanged != null)
            {
                valueChanged(angleInDegrees);
            }
        }

        protected override void DisposeNativeResources()
        {
            // Free throws on an unallocated handle, so the check keeps repeated disposal from
            // failing.
            if (_callbackHandle.IsAllocated)
            {
                _callbackHandle.Free();
            }

            base.DisposeNativeResources();
        }
    }
}
