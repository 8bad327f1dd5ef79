/*
 * Keeps a stack of values for each type, so Resolve returns the most recently added value first:
 * after Add(a) and Add(b), it gives b, then a, then null.
 */
using System;
using System.Collections.Generic;

namespace ObviVik.Commons.Services
{
    public class NavigationParameterService : INavigationParameterService
    {
        private readonly Dictionary<Type, Stack<object>> _parameters =
            new Dictionary<Type, Stack<object>>();

        public object Resolve(Type parameterType)
        {
            if (!_parameters.TryGetValue(parameterType, out var parameters) || parameters.Count is 0) return null;
            var parameter = parameters.Pop();
            // Empty stacks are dropped, so the dictionary holds only types with pending values.
            if (parameters.Count is 0) _parameters.Remove(parameterType);
            return parameter;
        }

        public void Add<T>(T data)
        {
            // Keyed by the static type T, so a value added as its base type resolves only under
            // that base type.
            if (!_parameters.TryGetValue(typeof(T), out var param))
            {
                param = new Stack<object>();
                _parameters.Add(typeof(T), param);
            }

            param.Push(data);
        }
    }
}
