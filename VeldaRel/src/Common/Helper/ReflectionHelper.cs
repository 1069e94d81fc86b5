using System;
using System.Reflection;

namespace VeldaRel.Common.Helper
{
    public class ReflectionHelper
    {
        /// <summary>
        /// Creates an instance of the named type from the named assembly with its parameterless
        /// constructor.
        /// </summary>
        public static T CreateInstance<T>(string typeName, string assemblyName)
        {
            var type = Assembly.Load(assemblyName).GetType(typeName, true);
            return (T)Activator.CreateInstance(type);
        }
    }
}
