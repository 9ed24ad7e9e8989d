/*
 * Supplies a competing machine-info state for one specific laptop model. The constructor fixes the
 * manufacturer, model, machine type, bundle and system type, and declares no needed paths.
 * EvaluateEligibility makes the component eligible only when the machine's management info reports
 * the same manufacturer and model as the two constants.
 */
namespace Tobii.EyeX.Components.Maverick
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Tobii.EyeX.Framework.States;
    using Tobii.EyeX.Framework.States.Components;

    [Export(typeof(ICompetingStateProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MaverickNeptuneMachineInfoStateComponent : MachineInfoStateComponent
    {
        private static readonly string NeptuneManufacturer = "Acer";
        private static readonly string NeptuneModel = "Aspire VN7-793G";

        public MaverickNeptuneMachineInfoStateComponent()
        {
            // No dependant provider
            NeedsPaths = new List<PropertyPath>(0);
            Rank = 2010;
            MachineType = MachineType.Desktop;
            Machine = new Machine { Manufacturer = NeptuneManufacturer, Model = NeptuneModel };
            BundleManufacturer = BundleManufacturer.ComputerManufacturer;
            BundleProduct = BundleProduct.Eval;
            SystemType = SystemType.EyeX;
        }

        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError detailedError)
        {
            detailedError = null;
            var manufacturer = this.GetManagementInfo("Manufacturer");
            var model = this.GetManagementInfo("Model");
            // Both values must match exactly, including case. detailedError stays null whether or
            // not the machine matches.
            return (manufacturer.Equals(NeptuneManufacturer)
                && model.Equals(NeptuneModel));
        }
    }

}
