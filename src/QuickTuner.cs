using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Much faster variables than coding, debugging and rebuilding, especially for minor tweaks
/// WARNING: THIS SHOULD BE USED ONLY TEMPORARILY
/// </summary>
public static class QuickTuner
{
    #region Init

    // stores variables
    public static Dictionary<string, object> Vars = null;

    // kinda like Get/Set.  If the variable exists, return the current value from the dictionary.  Otherwise, create the entry and use the passed in default value
    public static T Get<T>( string varName, T defaultValue )
    {
        // The dictionary is created on first use.
        if( Vars == null )
        {
            Vars = new Dictionary<string, object>();
        }

        object value;
        T result;
        if( !Vars.TryGetValue( varName, out value ) )
        {
            result = defaultValue;
            // The first call stores the default; later calls return the stored value and ignore
            // their own default.
            Vars[varName] = result;
        }
        else
        {
            // Throws InvalidCastException when T differs from the stored type, e.g. Get<int> after
            // Get<float> on the same name.
            result = (T)value;
        }

        return result;
    }
    #endregion
}
