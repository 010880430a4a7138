/*
 * Singleton components that map each value of an enum to an object, and in ObjectStringLookup to a
 * string as well. The pairs live in parallel lists serialized on the component. Enabling a
 * component makes it the static instance, replacing any earlier one with a warning, and resizes
 * its lists to the enum's current values. Static GetObj, GetString and FindIndex scan the
 * instance's enumList and index the other lists with the match, returning null for values not
 * listed. Static fields exist per closed generic type, so each set of type arguments has its own
 * instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Catastrophe
{
    //================================
    //====== Single Object ===========
    //================================
    public class ObjectLookup<EnumType, ObjType, UniqueObjType> : MonoBehaviour
        where EnumType : IConvertible
        where ObjType : UnityEngine.Object
    {
        /// <summary>
        /// UniqueObjType is used nowhere else here; passing the subclass itself gives each subclass
        /// its own copy of this field, even when the enum and object types match.
        /// </summary>
        private static ObjectLookup<EnumType, ObjType, UniqueObjType> _instance;

        /// <summary>
        /// Parallel lists: objList[i] belongs to enumList[i].
        /// </summary>
        public List<EnumType> enumList;
        public List<ObjType> objList;

        public void OnEnable()
        {
            if( ObjectLookup<EnumType, ObjType, UniqueObjType>._instance != null )
            {
                Debug.LogWarning
                    (
                        string.Format
                        (
                            "OnEnable: There is more than one instance of a singleton. Replacing {0} with {1}",
                            ObjectLookup<EnumType, ObjType, UniqueObjType>._instance.name,
                            gameObject.name
                        )
                    );
            }

            // The most recently enabled component wins.
            ObjectLookup<EnumType, ObjType, UniqueObjType>._instance = this;
            ResetOrResizeIfNecessary();
        }

        private void ResetObjs()
        {
            objList = new List<ObjType>();
            enumList = new List<EnumType>();
        }

        public void ResetOrResizeIfNecessary()
        {
            // Set first because FindIndex is static and reads the lists through _instance; during
            // a resize it must search this component's old enumList.
            ObjectLookup<EnumType, ObjType, UniqueObjType>._instance = this;

            if( objList == null )
            {
                ResetObjs();
            }
            Array enumArray = Enum.GetValues( typeof( EnumType ) );

            // Lists are rebuilt only when the counts differ; an enum reordered or renamed without
            // changing its size keeps the old pairing.
            if( objList.Count != enumArray.Length )
            {
                // An empty list is filled with every enum value paired with null.
                if( objList.Count == 0 )
                {
                    objList = new List<ObjType>( enumArray.Length );
                    enumList = new List<EnumType>( enumArray.Length );

                    for( int i = 0; i < enumArray.Length; ++i )
                    {
                        EnumType enumObj = (EnumType)enumArray.GetValue( i );
                        enumList.Add( enumObj );
                        objList.Add( null );
                    }
                }
                else
                {
                    // Otherwise each enum value keeps its old object, matched by value through the
                    // old enumList; new values get null and removed ones are dropped. For example,
                    // {A, B, C} growing to {A, B, C, D} keeps A to C and adds D with null.
                    List<ObjType> newObjList = new List<ObjType>();
                    List<EnumType> newEnumList = new List<EnumType>();

                    for( int i = 0; i < enumArray.Length; ++i )
                    {
                        EnumType enumInt = (EnumType)enumArray.GetValue( i );
                        newEnumList.Add( enumInt );
                        int findIdx = FindIndex( enumInt );

                        ObjType foundObj = null;
                        if( findIdx >= 0 )
                        {
                            foundObj = objList[ findIdx ];
                        }

                        newObjList.Add( foundObj );
                    }

                    // The old lists are replaced only after the loop, so FindIndex searches them
                    // throughout.
                    objList = newObjList;
                    enumList = newEnumList;
                }
            }
        }

        private void OnDestroy()
        {
            // Clears the static slot, so Initialized reports false afterwards.
            ObjectLookup<EnumType, ObjType, UniqueObjType>._instance = null;
        }

        public bool IsReady()
        {
            // True once the lists exist; this says nothing about whether this component is the
            // registered instance.
            return objList != null;
        }

        public static ObjType GetObj( EnumType posID )
        {
            // FindIndex dereferences _instance, so a call before any component is enabled fails;
            // Initialized lets callers check first.
            int findIdx = FindIndex( posID );
            if( findIdx < 0 )
            {
                return null;
            }
            return ObjectLookup<EnumType, ObjType, UniqueObjType>._instance.objList[ findIdx ];
        }

        public static int FindIndex( EnumType posID )
        {
            // Linear scan with Equals; if a value appears twice, the first match wins.
            for( int i = 0; i < ObjectLookup<EnumType, ObjType, UniqueObjType>._instance.enumList.Count; ++i )
            {
                if( ObjectLookup<EnumType, ObjType, UniqueObjType>._instance.enumList[ i ].Equals( posID ) )
                {
                    return i;
                }
            }

            return -1;
        }

        public static bool Initialized()
        {
            return ObjectLookup<EnumType, ObjType, UniqueObjType>._instance != null;
        }
    }

    //================================
    //====== Single Object & String ==
    //================================
    public class ObjectStringLookup<EnumType, ObjType> : MonoBehaviour
        where EnumType : IConvertible
        where ObjType : UnityEngine.Object
    {
        /// <summary>
        /// With no third type argument, subclasses sharing the same enum and object types share
        /// this one static slot.
        /// </summary>
        private static ObjectStringLookup<EnumType, ObjType> _instance;

        public List<EnumType> enumList;
        public List<ObjType> objList;
        /// <summary>
        /// A third parallel list, kept the same length and order as enumList.
        /// </summary>
        public List<string> strList;

        public void OnEnable()
        {
            if( ObjectStringLookup<EnumType, ObjType>._instance != null )
            {
                Debug.LogWarning
                    (
                        string.Format
                        (
                            "OnEnable: There is more than one instance of a singleton. Replacing {0} with {1}",
                            ObjectStringLookup<EnumType, ObjType>._instance.name,
                            gameObject.name
                        )
                    );
            }

            ObjectStringLookup<EnumType, ObjType>._instance = this;
            ResetOrResizeIfNecessary();
        }

        private void ResetObjs()
        {
            objList = new List<ObjType>();
            enumList = new List<EnumType>();
            strList = new List<string>();
        }

        public void ResetOrResizeIfNecessary()
        {
            // Set first so the static FindIndex searches this component's old lists during a
            // resize.
            ObjectStringLookup<EnumType, ObjType>._instance = this;

            if( objList == null )
            {
                ResetObjs();
            }
            Array enumArray = Enum.GetValues( typeof( EnumType ) );

            if( objList.Count != enumArray.Length )
            {
                if( objList.Count == 0 )
                {
                    objList = new List<ObjType>( enumArray.Length );
                    enumList = new List<EnumType>( enumArray.Length );
                    strList = new List<string>( enumArray.Length );

                    for( int i = 0; i < enumArray.Length; ++i )
                    {
                        EnumType enumObj = (EnumType)enumArray.GetValue( i );
                        enumList.Add( enumObj );
                        objList.Add( null );
                        strList.Add( null );
                    }
                }
                else
                {
                    List<ObjType> newObjList = new List<ObjType>();
                    List<EnumType> newEnumList = new List<EnumType>();
                    List<string> newStrList = new List<string>();

                    for( int i = 0; i < enumArray.Length; ++i )
                    {
                        EnumType enumInt = (EnumType)enumArray.GetValue( i );
                        newEnumList.Add( enumInt );
                        int findIdx = FindIndex( enumInt );

                        ObjType foundObj = null;
                        string foundStr = null;
                        // The object and string are carried over together, so a value keeps both
                        // entries across a resize.
                        if( findIdx >= 0 )
                        {
                            foundObj = objList[ findIdx ];
                            foundStr = strList[ findIdx ];
                        }

                        newObjList.Add( foundObj );
                        newStrList.Add( foundStr );
                    }

                    objList = newObjList;
                    enumList = newEnumList;
                    strList = newStrList;
                }
            }
        }

        private void OnDestroy()
        {
            ObjectStringLookup<EnumType, ObjType>._instance = null;
        }

        public bool IsReady()
        {
            return objList != null;
        }

        public static ObjType GetObj( EnumType posID )
        {
            int findIdx = FindIndex( posID );
            if( findIdx < 0 )
            {
                return null;
            }
            return ObjectStringLookup<EnumType, ObjType>._instance.objList[ findIdx ];
        }

        /// <summary>
        /// Returns null both for a value not in the list and for a value whose string was never
        /// set.
        /// </summary>
        public static string GetString( EnumType posID )
        {
            int findIdx = FindIndex( posID );
            if( findIdx < 0 )
            {
                return null;
            }
            return ObjectStringLookup<EnumType, ObjType>._instance.strList[ findIdx ];
        }

        public static int FindIndex( EnumType posID )
        {
            for( int i = 0; i < ObjectStringLookup<EnumType, ObjType>._instance.enumList.Count; ++i )
            {
                if( ObjectStringLookup<EnumType, ObjType>._instance.enumList[ i ].Equals( posID ) )
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
