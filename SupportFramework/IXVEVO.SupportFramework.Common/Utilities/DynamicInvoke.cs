using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Reaches a type by reflection, by assembly name or file path and full type name:
    /// a null member constructs it, a property name gets (no value) or sets (a value) it,
    /// a method name calls it with the given arguments (an object[] or one value).
    /// </summary>
    public static class DynamicInvoke
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>The last call's member name and argument array, as they are after the call (ref results included).</summary>
        public static object[] LastParameterSet { get; private set; }

        public static object Invoke(string assembly, string typeName, string member = null, object parameters = null,
            object instance = null, bool catchExceptions = false, bool ignoreCase = false)
        {
            try
            {
                Type type = GetType(assembly, typeName);
                object[] args = parameters as object[] ?? (parameters == null ? new object[0] : new[] { parameters });
                LastParameterSet = new object[] { member, args };
                if (member == null)
                    return Activator.CreateInstance(type, args);

                BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance
                    | (ignoreCase ? BindingFlags.IgnoreCase : 0);
                StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                PropertyInfo property = type.GetProperties(flags).FirstOrDefault(p => p.GetIndexParameters().Length == 0 && string.Equals(p.Name, member, comparison));
                MethodInfo method = property != null ? null
                    : type.GetMethods(flags).First(m => m.GetParameters().Length == args.Length && string.Equals(m.Name, member, comparison));
                // An instance member called without an instance is called on a new one.
                if (instance == null && !(property != null ? property.GetAccessors(true)[0] : method).IsStatic)
                    instance = Activator.CreateInstance(type);
                if (method != null)
                    return method.Invoke(instance, args);
                if (parameters == null)
                    return property.GetValue(instance, null);
                property.SetValue(instance, parameters, null);
                return null;
            }
            catch (Exception)
            {
                if (!catchExceptions)
                    throw;
                return null;
            }
        }

        /// <summary>Forgets the type loaded for these names.</summary>
        public static void Cleanup(string assembly, string typeName)
        {
            lock (types)
                types.Remove(assembly + "|" + typeName);
        }

        static Type GetType(string assembly, string typeName)
        {
            string key = assembly + "|" + typeName;
            lock (types)
            {
                Type type;
                if (!types.TryGetValue(key, out type))
                {
                    Assembly asm = assembly.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || assembly.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                        ? Assembly.LoadFrom(assembly.Replace('\\', Path.DirectorySeparatorChar))
                        : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assembly) ?? Assembly.Load(assembly);
                    type = asm.GetType(typeName, true);
                    types[key] = type;
                }
                return type;
            }
        }
    }
}
