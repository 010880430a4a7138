/*
 * Extends the activator scan with components already in the scene: ImportAll returns the newly
 * built plain instances first, then every matching MonoBehaviour found by FindObjectsOfType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel
{
    public class UnityImporter : ActivatorImporter
    {
        public UnityImporter() : base()
        {
        }

        public List<T> ImportInstances<T>(Type callingType)
        {
            List<T> retValue = new List<T>();

            // FindObjectsOfType returns only active objects, so components on inactive objects are
            // not imported.
            MonoBehaviour[] monoBehaviours = GameObject.FindObjectsOfType<MonoBehaviour>();
            for (int bIndex = 0; bIndex < monoBehaviours.Length; bIndex++)
            {
                MonoBehaviour monoBehaviour = monoBehaviours[bIndex];
                Type type = monoBehaviour.GetType();

                // Keeps a component only if it is a T and its AutoImport attributes name
                // callingType.
                if (monoBehaviour is T && typeof(T).IsAssignableFrom(type))
                {
                    if (IsAutoImport(callingType, type))
                    {
                        retValue.Add((T)(object)monoBehaviour);
                    }
                }
            }

            return retValue;
        }

        public override List<T> ImportAll<T>(Type callingType)
        {
            List<T> retValue = base.ImportAll<T>(callingType);
            retValue.AddRange(ImportInstances<T>(callingType));
            return retValue;
        }
    }
}
