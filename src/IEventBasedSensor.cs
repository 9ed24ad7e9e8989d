namespace Tobii.EyeX.Components.Maverick
{
    using System;

    /// <summary>
    /// implements a monitorable sensor on maverick controller board
    /// </summary>
    public interface IEventBasedSensor<T>
    {
        /// <summary>
        /// Total tries, with the wait in milliseconds between failed ones.
        /// </summary>
        void Connect(int maxReconnectionAttempts, int timeoutBetweenConnectionAttemptsMs);

        bool IsConnected();

        event Action<T> ValueChanged;

        T Value { get; }
    }
}
