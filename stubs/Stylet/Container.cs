// Stand-in for StyletIoC's container (Stylet can't be had here): hands out what the host registered, itself
// for IContainer, and builds any other class through its public constructor, each parameter resolved the same way.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StyletIoC
{
    public interface IContainer
    {
        T Get<T>();
        object Get(Type type);
    }

    public class Container : IContainer
    {
        readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public Container()
        {
            Register<IContainer>(this);
        }

        public void Register<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }

        public T Get<T>() => (T)Get(typeof(T));

        public object Get(Type type)
        {
            if (_instances.TryGetValue(type, out var instance))
                return instance;
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return ctor.Invoke(ctor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }
    }
}
