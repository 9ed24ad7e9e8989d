// Stand-in for the host engine's part: the state component manager and the state manager that
// it exports to the plug-in's parts.
namespace Tobii.EyeX.Framework.States
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// Answers a path from the highest-ranked eligible provider that offers it.
    /// </summary>
    [Export(typeof(IStateComponentManager))]
    public class StateComponentManager : IStateComponentManager
    {
        [ImportMany]
        public IEnumerable<Lazy<ICompetingStateProvider>> Providers { get; set; }

        public bool TryGetStateValue<T>(out T value, PropertyPath path)
        {
            foreach (var provider in Providers.Select(p => p.Value).Where(p => p.Provides(path)).OrderByDescending(p => p.Rank))
            {
                IStateComponentEvaluationError error;
                if (provider.EvaluateEligibility(null, out error))
                {
                    value = (T)provider.GetValue(path);
                    return true;
                }
            }

            value = default(T);
            return false;
        }
    }

    /// <summary>
    /// Passes each pushed value on to whoever listens.
    /// </summary>
    [Export(typeof(IStateManager))]
    public class StateManager : IStateManager
    {
        public event Action<PropertyPath, object> ValueChanged;

        public void SetValue(PropertyPath path, object value)
        {
            var valueChanged = ValueChanged;
            if (valueChanged != null)
            {
                valueChanged(path, value);
            }
        }
    }
}
