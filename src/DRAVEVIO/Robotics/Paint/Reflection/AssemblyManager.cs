using System;
using System.Reflection;

namespace DRAVEVIO.Robotics.Paint.Reflection
{
    /// <summary>
    /// Creates objects by full type name. Errors are not caught here; callers such as DataManager
    /// log them.
    /// </summary>
    public class AssemblyManager
    {
        /// <summary>
        /// Searches the assemblies loaded in the application; null when none holds the type.
        /// </summary>
        public object CreateInstance(string type)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(type);
                if (t != null)
                    return Activator.CreateInstance(t);
            }

            return null;
        }

        /// <summary>
        /// Loads the assembly file (a path, as Assembly.LoadFrom takes it); null when it does not
        /// hold the type.
        /// </summary>
        public object CreateInstance(string type, string assembly)
        {
            Type t = Assembly.LoadFrom(assembly).GetType(type);
            if (t == null)
                return null;

            return Activator.CreateInstance(t);
        }
    }
}
