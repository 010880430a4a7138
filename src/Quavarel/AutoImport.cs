/*
 * Attribute that marks a class for automatic import by one or more systems; CanSystemImportClass
 * decides whether a given system type is one of those named.
 */
using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// AllowMultiple lets one class name several systems, each checked in turn until one matches.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AutoImport : Attribute
    {
        protected Type systemType;

        public AutoImport(Type SystemType)
        {
            systemType = SystemType;
        }

        public Type GetSystemType()
        {
            return systemType;
        }

        public static bool CanSystemImportClass(Type systemType, Type classType)
        {
            object[] attributes = classType.GetCustomAttributes(typeof(AutoImport), true);

            bool retValue = false;

            for (int attributeIndex = 0; attributeIndex < attributes.Length; attributeIndex++)
            {
                AutoImport attribute = attributes[attributeIndex] as AutoImport;

                // Matches when the calling system is the named type or derives from or implements
                // it; e.g. a class tagged AutoImport(typeof(KoSerializationManager)) matches that
                // manager and its subclasses.
                bool systemIsAssignableFromClass = attribute.GetSystemType().IsAssignableFrom(systemType);
                bool systemImplementsInterface = new List<Type>(systemType.GetInterfaces()).Contains(attribute.GetSystemType());

                if (systemIsAssignableFromClass || systemImplementsInterface)
                {
                    retValue = true;
                    break;
                }
            }

            return retValue;
        }
    }
}
