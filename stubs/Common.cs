// Stand-in for the host engine's common library: only the members that the plug-in calls.
namespace Tobii.EyeX.Common
{
    using System;

    public abstract class DisposableBase : IDisposable
    {
        public void Dispose()
        {
            DisposeNativeResources();
        }

        protected virtual void DisposeNativeResources()
        {
        }
    }
}

namespace Tobii.EyeX.Common.Extensions
{
    using System;

    public static class LogExtensions
    {
        public static void LogInfo(this object source, string message)
        {
            Console.WriteLine("INFO " + source.GetType().Name + ": " + message);
        }

        public static void LogError(this object source, string message)
        {
            Console.WriteLine("ERROR " + source.GetType().Name + ": " + message);
        }
    }
}

namespace Tobii.EyeX.Common.PropertyBag
{
    using System.Collections.Generic;

    public interface IPropertyBag
    {
        T GetValue<T>(string name);
    }

    /// <summary>
    /// A plain bag of named values.
    /// </summary>
    public class PropertyBag : Dictionary<string, object>, IPropertyBag
    {
        public T GetValue<T>(string name)
        {
            return (T)this[name];
        }
    }
}
