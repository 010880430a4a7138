/*
 * Serializable record of a source string and a target type. JSON keeps only Source and TypeName,
 * and DesiredType is rebuilt from TypeName the first time it is read.
 */
using System;
using UnityEngine;
using Quavarel.Managers;
using Newtonsoft.Json;

namespace Quavarel
{
    class SlowLoadItem : IItem
    {
        [JsonIgnore]
        protected Type _desiredType;

        public SlowLoadItem()
        {

        }

        public SlowLoadItem(string source, Type type)
        {
            Source = source;
            DesiredType = type;
        }

        public SlowLoadItem(string source, string typeName)
        {
            Source = source;
            TypeName = typeName;
        }

        [JsonProperty]
        public string Source
        {
            get;
            protected set;
        }

        [JsonProperty]
        public string TypeName
        {
            get;
            protected set;
        }

        [JsonIgnore]
        public Type DesiredType
        {
            // Resolved lazily and cached. After deserialization _desiredType is null, so the first
            // read calls Type.GetType(TypeName), which returns null for a name it cannot resolve;
            // the setter keeps TypeName in step with the assigned type.
            get
            {
                if (null == _desiredType)
                {
                    _desiredType = Type.GetType(TypeName);
                }
                return _desiredType;
            }
            set
            {
                _desiredType = value;
                TypeName = value.FullName;
            }
        }

        #region IItem implementation

        /// <summary>
        /// Name is the runtime class name, and Size is 0 for every instance.
        /// </summary>
        public string Name
        {
            get
            {
                return GetType().Name;
            }
        }

        public int Size
        {
            get
            {
                return 0;
            }
        }

        #endregion
    }
}
