/*
 * Publishes the tracker-to-screen angle as state, derived from the shared angle sensor, for the
 * same machine model matched by the machine-info component. The constructor declares a dependency
 * on machine info, adds an availability flag and a getter-backed angle value, and tries to connect
 * up to three times. Reading the getter retries a single connection when the sensor is not
 * connected. Sensor events push new values through the same getter, so the state updates both on
 * demand and on change.
 */
namespace Tobii.EyeX.Components.Maverick
{
    using System;
    using System.ComponentModel.Composition;
    using System.Security;
    using Tobii.EyeX.Common.Extensions;
    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    [Export(typeof(ICompetingStateProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TrackerToScreenAngleComponent : ValueStateComponentBase
    {
        private static readonly PropertyPath AngleSensorAvailablePath =
            new PropertyPath("component.sensors.angle.available");

        private static readonly PropertyPath TrackerToScreenAngleValuePath =
            new PropertyPath("component.sensors.angle.trackertoscreen");

        /// <summary>
        /// Published angle is this minus the sensor reading: a reading of 45 gives 90, and a
        /// reading of 135 gives 0.
        /// </summary>
        private const double AngleOffset = 135;

        private readonly IStateComponentManager _stateComponentManager;
        private readonly IStateManager _stateManager;
        private readonly IEventBasedSensor<double> _sensorReader;

        [ImportingConstructor]
        public TrackerToScreenAngleComponent(
            [Import] IStateComponentManager stateComponentManager,
            [Import] IStateManager stateManager,
            [Import] IEventBasedSensor<double> sensorReader)
        {
            _stateComponentManager = stateComponentManager;
            _stateManager = stateManager;
            _sensorReader = sensorReader;

            Rank = 3000;

            AddNeededPath("component.machineInfo", false);
            // Set to true unconditionally, regardless of whether the sensor later connects.
            AddValueByContainer(AngleSensorAvailablePath, true, null, null);

            // Runs before the getter and event handler exist. Failure is only logged, so
            // construction still completes without a sensor. If every attempt fails, this can
            // block for about 1.5 s (three 500 ms sleeps).
            TryConnectToSensor(3);

            var getter = AddValueByGetter(TrackerToScreenAngleValuePath,
                key => {
                    // A single retry that sleeps 500 ms if it fails; Value is read afterwards
                    // whether or not the retry succeeded.
                    if (!sensorReader.IsConnected())
                    {
                        // Try to reconnect
                        TryConnectToSensor(1);
                    }
                    return AngleOffset - sensorReader.Value;
                }, _stateManager);

            _sensorReader.ValueChanged += angle =>
            {
                // Applies the same offset conversion as the getter, so polled and pushed values
                // agree.
                getter.SetValue(null, AngleOffset - angle);
            };
        }

        private void TryConnectToSensor(int maxConnectionAttempts)
        {
            try
            {
                this.LogInfo("Connecting to sensor...");
                _sensorReader.Connect(maxConnectionAttempts, 500);
            }
            catch (Exception e)
            {
                // Swallows the IOException Connect throws after repeated failures, along with any
                // other error.
                this.LogError("Unable to connect to angle sensor due to an error: " + e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Evaluate eligibility.
        /// </summary>
        /// <param name="param">Parameter string</param>
        /// <returns>True if the machine is the supported model, false otherwise.</returns>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;

            IPropertyBag machineInfo;
            // Not eligible until machine info is available. After that, the nested Machine bag's
            // manufacturer and model must equal the strings the machine-info component uses,
            // compared case-sensitively with ==.
            if (!_stateComponentManager.TryGetStateValue(out machineInfo, "component.machineInfo"))
            {
                return false;
            }

            var current = machineInfo.GetValue<IPropertyBag>("Machine");
            var manufacturer = current.GetValue<string>("Manufacturer");
            var model = current.GetValue<string>("Model");

            return (manufacturer == "Acer" && model == "Aspire VN7-793G");
        }
    }

}
