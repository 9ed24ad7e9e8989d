namespace Tobii.EyeX.Components.Maverick.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.Framework.States;
    using Xunit;

    // One class, so that its tests, which share the board and the environment, run one at a time.
    public class PluginTests : IDisposable
    {
        // The plug-in's parts composed with the host's, as the host engine does.
        private readonly CompositionContainer _container = new CompositionContainer(new AggregateCatalog(
            new AssemblyCatalog(typeof(TrackerToScreenAngleComponent).Assembly),
            new AssemblyCatalog(typeof(StateManager).Assembly)));

        /// <summary>
        /// The board's angle and presence are static, so a previous test's values would otherwise
        /// leak in; the model set here is the one the eligibility test treats as eligible.
        /// </summary>
        public PluginTests()
        {
            AngleMeasurer.Present = true;
            AngleMeasurer.SetAngle(0);
            SetMachine("Acer", "Aspire VN7-793G");
        }

        /// <summary>
        /// Runs after each test; one test has already disposed the container itself by then.
        /// </summary>
        public void Dispose()
        {
            _container.Dispose();
        }

        /// <summary>
        /// The machine-info stub's GetManagementInfo reads its answers from these two variables.
        /// </summary>
        private static void SetMachine(string manufacturer, string model)
        {
            Environment.SetEnvironmentVariable("Manufacturer", manufacturer);
            Environment.SetEnvironmentVariable("Model", model);
        }

        [Fact]
        public void ConnectMakesAtMostTheGivenTriesAndListsEachFailure()
        {
            var sensor = _container.GetExportedValue<IEventBasedSensor<double>>();
            // With zero tries the sensor is expected to stay unconnected even though the board is
            // present.
            sensor.Connect(0, 0);
            Assert.False(sensor.IsConnected());

            AngleMeasurer.Present = false;
            // With the board absent and two tries, a single IOException is expected whose message
            // numbers each failed attempt and has no third.
            var error = Assert.Throws<IOException>(() => sensor.Connect(2, 0));
            Assert.Contains("#1 attempt", error.Message);
            Assert.Contains("#2 attempt", error.Message);
            Assert.DoesNotContain("#3", error.Message);

            AngleMeasurer.Present = true;
            sensor.Connect(2, 0);
            Assert.True(sensor.IsConnected());
        }

        [Fact]
        public void SensorReadsTheBoardRaisesEachUpdateAndFreesItsCallbackOnDispose()
        {
            var sensor = _container.GetExportedValue<IEventBasedSensor<double>>();
            var heard = new List<double>();
            // Adding heard.Add as the handler records every raised value in order.
            sensor.ValueChanged += heard.Add;

            // SetAngle calls the callback of every measurer created so far, so the sensor's Value
            // and its event should each show 80 exactly once.
            AngleMeasurer.SetAngle(80);
            Assert.Equal(80, sensor.Value);
            Assert.Equal(new[] { 80.0 }, heard);

            // Disposing early lets the test inspect the sensor after its disposal.
            _container.Dispose();
            // The field is looked up by name; renaming it makes GetField return null and the test
            // fail.
            var handle = typeof(AngleDataSensor).GetField("_callbackHandle", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False(((GCHandle)handle.GetValue(sensor)).IsAllocated);
        }

        [Fact]
        public void NeptuneMachineInfoIsPublished()
        {
            IPropertyBag machineInfo;
            // The string converts implicitly to PropertyPath.
            Assert.True(_container.GetExportedValue<IStateComponentManager>().TryGetStateValue(out machineInfo, "component.machineInfo"));
            var machine = machineInfo.GetValue<IPropertyBag>("Machine");
            Assert.Equal("Acer", machine.GetValue<string>("Manufacturer"));
            Assert.Equal("Aspire VN7-793G", machine.GetValue<string>("Model"));
        }

        [Fact]
        public void TrackerToScreenAngleIsReadOnDemandAndPushedOnEachUpdate()
        {
            var manager = _container.GetExportedValue<IStateComponentManager>();
            var pushed = new List<string>();
            _container.GetExportedValue<IStateManager>().ValueChanged += (path, value) => pushed.Add(path + "=" + value);
            // Only the push for 120 is expected. The stub manager imports providers lazily, and
            // they are first created by the reads below. So nothing listens to the board at 100,
            // and the first read gets 35 from the board's stored angle.
            AngleMeasurer.SetAngle(100);

            bool available;
            double angle;
            // Passes only if the read succeeds and the value read is true.
            Assert.True(manager.TryGetStateValue(out available, "component.sensors.angle.available") && available);
            Assert.True(manager.TryGetStateValue(out angle, "component.sensors.angle.trackertoscreen"));
            Assert.Equal(35, angle);

            AngleMeasurer.SetAngle(120);
            Assert.Equal(new[] { "component.sensors.angle.trackertoscreen=15" }, pushed);
        }

        [Fact]
        public void TrackerComposesWithoutTheBoardAndALaterReadReconnects()
        {
            // The board is removed before any part is created, so the tracker composes without it;
            // a read is still expected to succeed while the sensor stays unconnected.
            AngleMeasurer.Present = false;
            var manager = _container.GetExportedValue<IStateComponentManager>();
            var sensor = _container.GetExportedValue<IEventBasedSensor<double>>();
            double angle;
            Assert.True(manager.TryGetStateValue(out angle, "component.sensors.angle.trackertoscreen"));
            Assert.False(sensor.IsConnected());

            AngleMeasurer.Present = true;
            // Once the board is present again, a later read is expected to reconnect the sensor.
            Assert.True(manager.TryGetStateValue(out angle, "component.sensors.angle.trackertoscreen"));
            Assert.True(sensor.IsConnected());
        }

        [Fact]
        public void OnlyTheNeptuneMakesTheComponentsEligible()
        {
            var tracker = _container.GetExportedValues<ICompetingStateProvider>().OfType<TrackerToScreenAngleComponent>().Single();
            IStateComponentEvaluationError error;
            Assert.True(tracker.EvaluateEligibility(null, out error));

            // The model is changed after the components exist; eligibility must follow it on each
            // call. Once it does, no provider answers either path.
            SetMachine("Acer", "Aspire V3-772G");
            Assert.False(tracker.EvaluateEligibility(null, out error));
            object value;
            var manager = _container.GetExportedValue<IStateComponentManager>();
            Assert.False(manager.TryGetStateValue(out value, "component.machineInfo"));
            Assert.False(manager.TryGetStateValue(out value, "component.sensors.angle.available"));
        }

        [Fact]
        public void ContainerLoadsBothProvidersAroundOneSharedSensor()
        {
            // Getting the exported values creates the providers; composing the tracker is what
            // connects the shared sensor checked below.
            var providers = _container.GetExportedValues<ICompetingStateProvider>();
            Assert.Single(providers.OfType<TrackerToScreenAngleComponent>());
            Assert.Single(providers.OfType<MaverickNeptuneMachineInfoStateComponent>());
            // The tracker component connected the one sensor that the container shares.
            Assert.True(_container.GetExportedValue<IEventBasedSensor<double>>().IsConnected());
        }
    }
}
