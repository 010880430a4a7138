/*
 * Builds one new instance of every non-component class, in all loaded assemblies, whose AutoImport
 * attributes name the calling system, and returns them as T; ImportAll is the virtual entry point
 * that subclasses widen with other sources.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Quavarel
{
    public class ActivatorImporter : IImporter
    {
        /// <summary>
        /// True only when the type carries at least one AutoImport attribute, inherited ones
        /// included, and one of them matches callingType.
        /// </summary>
        protected bool IsAutoImport(Type callingType, Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(AutoImport), true);
            AutoImport importerAttribute = null;
            if (attributes != null && attributes.Length > 0)
            {
                importerAttribute = attributes[0] as AutoImport;
            }

            return importerAttribute != null && AutoImport.CanSystemImportClass(callingType, type);
        }

        public List<T> CreateAndImportInstances<T>(Type callingType)
        {
            List<T> retValue = new List<T>();

            Type[] types;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int assemblyIndex = 0; assemblyIndex < assemblies.Length; assemblyIndex++)
            {
                Assembly assembly = assemblies[assemblyIndex];
                types = assembly.GetTypes();
                for (int typeIndex = 0; typeIndex < types.Length; typeIndex++)
                {
                    Type type = types[typeIndex];
                    if (IsAutoImport(callingType, type))
                    {
                        // MonoBehaviour types are skipped here; UnityImporter collects those from
                        // the live scene instead.
                        bool isMono = typeof(MonoBehaviour).IsAssignableFrom(type);
                        if (!isMono)
                        {
                            // Each matching type needs a public parameterless constructor and must
                            // be a T, or the create or the cast throws and the whole scan stops.
                            object instance = Activator.CreateInstance(type);
                            retValue.Add((T)instance);
                        }
                    }
                }
            }

            return retValue;
        }

        public virtual List<T> ImportAll<T>(Type callingType)
        {
            return CreateAndImportInstances<T>(callingType);
        }
    }
}
