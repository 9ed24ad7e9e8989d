/*
 * Composes the plug-in's assembly with the assembly holding StateManager into one MEF container,
 * much as the host engine would. It then asks the component manager for three state paths and
 * prints each value, or "not available". Finally, each command-line argument is parsed as a board
 * angle and handed to AngleMeasurer.SetAngle. Any value the plug-in pushes in response reaches the
 * listener registered first on the state manager.
 */
namespace Tobii.EyeX.Components.Maverick.Example
{
    using System;
    using System.ComponentModel.Composition.Hosting;
    using System.Globalization;
    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.Framework.States;

    /// <summary>
    /// Does the host engine's part: composes the plug-in, asks for its states, then moves the
    /// stand-in board to each angle given on the command line.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Leaving the using block disposes the container and so ends the run's composed parts,
            // even when a bad argument throws below.
            using (var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(TrackerToScreenAngleComponent).Assembly),
                new AssemblyCatalog(typeof(StateManager).Assembly))))
            {
                // This is subscribed before the angle loop so that values pushed during each
                // SetAngle call are printed.
                container.GetExportedValue<IStateManager>().ValueChanged += (path, value) =>
                {
                    Console.WriteLine("pushed " + path + " = " + value);
                };
                var manager = container.GetExportedValue<IStateComponentManager>();

                IPropertyBag machineInfo;
                // False when no eligible provider offers the path.
                if (manager.TryGetStateValue(out machineInfo, "component.machineInfo"))
                {
                    // The machine details are a second bag nested under "Machine"; GetValue casts,
                    // so each type argument must match the stored type.
                    var machine = machineInfo.GetValue<IPropertyBag>("Machine");
                    Console.WriteLine("component.machineInfo: " + machine.GetValue<string>("Manufacturer") + " " + machine.GetValue<string>("Model"));
                }
                else
                {
                    Console.WriteLine("component.machineInfo: not available");
                }

                foreach (var path in new[] { "component.sensors.angle.available", "component.sensors.angle.trackertoscreen" })
                {
                    object value;
                    // The conditional's branches are a boxed value and a string, so both print
                    // through string concatenation.
                    Console.WriteLine(path + ": " + (manager.TryGetStateValue(out value, path) ? value : "not available"));
                }

                foreach (var angle in args)
                {
                    Console.WriteLine("board angle " + angle);
                    // InvariantCulture makes "80.5" parse the same under any locale; a non-numeric
                    // argument throws FormatException and ends the run.
                    AngleMeasurer.SetAngle(double.Parse(angle, CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
