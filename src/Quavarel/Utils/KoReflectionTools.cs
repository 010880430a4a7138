/*
 * Reflection helpers that find a type by full name across all assemblies loaded in the current app
 * domain, build typed delegates to public methods looked up by name and optional parameter types
 * (static or bound to an object), and climb a class's base chain to find a closed form of an open
 * generic definition. Lookups that find nothing yield null or false.
 */
using System;
using System.Reflection;

namespace Quavarel.Utils
{
    public static class KoReflectionTools
    {
        public static Assembly[] GetAllLoadedAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public static Type GetTypeByName(string fullName, bool ignoreCase = false)
        {
            Type type = null;
            Assembly[] assembleis = GetAllLoadedAssemblies();
            // Assemblies are tried in the order the app domain reports them, and the loop stops at
            // the first match, so a name defined twice resolves to the earlier assembly; null if
            // none match.
            for ( int i = 0; i < assembleis.Length && type == null; ++i)
            {
                type = assembleis[i].GetType(fullName, false, ignoreCase);
            }
            return type;
        }

        /// <summary>
        /// Creates a reflected delegate bound to a static method.
        /// </summary>
        /// <returns>Return the delegate casted as TDelegate </returns>
        public static TDelegate BindDelegate<TDelegate>(Type type , string methodName, params Type[] parameterList ) where TDelegate : class
        {
            TDelegate result = null;

            // The class constraint alone would accept any reference type, such as string, so
            // non-delegate types are rejected here.
            if (typeof(TDelegate).IsSubclassOf(typeof(Delegate)) == false)
            {
                throw new InvalidOperationException("BindDelegate<TDelegate> TDelegate must inherit from TDelegate");
            }

            MethodInfo methodInfo = null;

            //bind
            if (parameterList == null || parameterList.Length == 0)
            {
                // Lookup by name alone throws AmbiguousMatchException when the public method is
                // overloaded; passing parameter types selects one overload.
                methodInfo = type.GetMethod(methodName);
            }
            else
            {
                methodInfo = type.GetMethod(methodName, parameterList);
            }

            if (methodInfo != null)
            {
				// With throwOnBindFailure false, a signature that does not fit TDelegate yields
				// null, as does a missing method.
				result = Delegate.CreateDelegate(typeof(TDelegate), methodInfo, false) as TDelegate;
            }

            return result;
        }

         /// <summary>
        /// Creates a reflected delegate bound to an instance.
        /// </summary>
        /// <returns>Return the delegate casted as TDelegate </returns>
        public static TDelegate BindDelegate<TDelegate>(object instance, string methodName, params Type[] parameterList) where TDelegate : class
        {
            TDelegate result = null;
            // The runtime type is searched, so public methods of a derived class are found.
            Type type = instance.GetType();

            if (typeof(TDelegate).IsSubclassOf(typeof(Delegate)) == false)
            {
                throw new InvalidOperationException("BindDelegate<TDelegate> TDelegate must inherit from TDelegate");
            }

            MethodInfo methodInfo = null;

            //bind
            if (parameterList == null || parameterList.Length == 0)
            {
                methodInfo = type.GetMethod(methodName);
            }
            else
            {
                methodInfo = type.GetMethod(methodName, parameterList);
            }

            if (methodInfo != null)
            {
                result = Delegate.CreateDelegate(typeof(TDelegate), instance, methodInfo, false) as TDelegate;
            }

            return result;
        }

        // Test whether currentType inherits from genericClassDefinition
        public static bool InheritsGenericDefinition( Type currentType,
                                      Type genericClassDefinition,
                                      out Type implementingType )
        {
            if ( currentType.IsGenericType )
            {
                Type cgt = currentType.GetGenericTypeDefinition();
                if( genericClassDefinition == cgt )
                {
                    implementingType = currentType;
                    return true;
                }
            }
            if( currentType.BaseType == null)
            {
                implementingType = null;
                return false;
            }

            // Recursion stops at a type with no base; interfaces are not examined. Example: for
            // class Foo : List<int> and List<>, Foo is not generic, so the call recurses to
            // List<int>, which matches and becomes implementingType.
            return InheritsGenericDefinition(currentType.BaseType,
                                             genericClassDefinition,
                                             out implementingType);
        }
    }
}
