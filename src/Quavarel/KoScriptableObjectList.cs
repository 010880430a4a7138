/*
 * Holds an ordered list of ScriptableObject assets with read-only count and index access, plus a
 * version number and a timestamp string taken from the local clock when the instance is
 * constructed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel
{

    public class KoScriptableObjectList : ScriptableObject
    {

        public List<ScriptableObject> assets = new List<ScriptableObject>();

        public string serializationTime = DateTime.Now.ToString();
        public int version;

        public int Count
        {
            get { return assets.Count; }
        }

        public ScriptableObject this[int index]
        {
            get{ return assets[index]; }
        }
    }
}
