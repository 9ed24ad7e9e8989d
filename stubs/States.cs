// Stand-in for the host engine's state framework: only the members that the plug-in and the
// host's part (Host.cs) call.
namespace Tobii.EyeX.Framework.States
{
    using System;

    public class PropertyPath
    {
        private readonly string _path;

        public PropertyPath(string path)
        {
            _path = path;
        }

        public static implicit operator PropertyPath(string path)
        {
            return new PropertyPath(path);
        }

        public override string ToString()
        {
            return _path;
        }
    }

    public interface IStateComponentEvaluationError
    {
    }

    /// <summary>
    /// A provider of state values; where several offer a path, the highest-ranked eligible one
    /// answers.
    /// </summary>
    public interface ICompetingStateProvider
    {
        int Rank { get; }

        bool EvaluateEligibility(string param, out IStateComponentEvaluationError detailedError);

        bool Provides(PropertyPath path);

        object GetValue(PropertyPath path);
    }

    public interface IStateComponentManager
    {
        bool TryGetStateValue<T>(out T value, PropertyPath path);
    }

    public interface IStateManager
    {
        event Action<PropertyPath, object> ValueChanged;

        void SetValue(PropertyPath path, object value);
    }
}

namespace Tobii.EyeX.Framework.States.Components
{
    using System;
    using System.Collections.Generic;
    using Tobii.EyeX.Common.PropertyBag;

    /// <summary>
    /// Pushes a path's new value to the state manager.
    /// </summary>
    public class ValueGetter
    {
        private readonly PropertyPath _path;
        private readonly IStateManager _stateManager;

        public ValueGetter(PropertyPath path, IStateManager stateManager)
        {
            _path = path;
            _stateManager = stateManager;
        }

        public void SetValue(object key, object value)
        {
            _stateManager.SetValue(_path, value);
        }
    }

    public abstract class ValueStateComponentBase : ICompetingStateProvider
    {
        private readonly Dictionary<string, Func<object, object>> _getters = new Dictionary<string, Func<object, object>>();

        public int Rank { get; protected set; }

        public List<PropertyPath> NeedsPaths { get; protected set; } = new List<PropertyPath>();

        public abstract bool EvaluateEligibility(string param, out IStateComponentEvaluationError detailedError);

        public bool Provides(PropertyPath path)
        {
            return _getters.ContainsKey(path.ToString());
        }

        public object GetValue(PropertyPath path)
        {
            return _getters[path.ToString()](null);
        }

        protected void AddNeededPath(PropertyPath path, bool subscribe)
        {
            NeedsPaths.Add(path);
        }

        protected void AddValueByContainer(PropertyPath path, object value, IStateManager stateManager, object key)
        {
            AddValueByGetter(path, getterKey => value, stateManager);
        }

        protected ValueGetter AddValueByGetter(PropertyPath path, Func<object, object> getter, IStateManager stateManager)
        {
            _getters.Add(path.ToString(), getter);
            return new ValueGetter(path, stateManager);
        }
    }

    public enum MachineType
    {
        Desktop
    }

    public enum BundleManufacturer
    {
        ComputerManufacturer
    }

    public enum BundleProduct
    {
        Eval
    }

    public enum SystemType
    {
        EyeX
    }

    public class Machine
    {
        public string Manufacturer { get; set; }

        public string Model { get; set; }
    }

    /// <summary>
    /// Publishes component.machineInfo from the properties that a subclass sets.
    /// </summary>
    public abstract class MachineInfoStateComponent : ValueStateComponentBase
    {
        protected MachineInfoStateComponent()
        {
            AddValueByGetter("component.machineInfo", key => new PropertyBag
            {
                { "Machine", new PropertyBag { { "Manufacturer", Machine.Manufacturer }, { "Model", Machine.Model } } },
                { "MachineType", MachineType },
                { "BundleManufacturer", BundleManufacturer },
                { "BundleProduct", BundleProduct },
                { "SystemType", SystemType }
            }, null);
        }

        public Machine Machine { get; protected set; }

        public MachineType MachineType { get; protected set; }

        public BundleManufacturer BundleManufacturer { get; protected set; }

        public BundleProduct BundleProduct { get; protected set; }

        public SystemType SystemType { get; protected set; }

        /// <summary>
        /// The machine's management query (which does not run on Linux): here the environment
        /// variable of that name, such as Manufacturer or Model.
        /// </summary>
        protected string GetManagementInfo(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }
    }
}
