/*
 * Holds navigation values given to Add and gives one back by its type.
 */
using System;

namespace ObviVik.Commons.Services
{
    public interface INavigationParameterService
    {
        object Resolve(Type parameterType);
        void Add<T>(T data);
    }
}
