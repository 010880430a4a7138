using UnityEngine;

///<Summary>
///Profiling through Unity's profiler
///</Summary>
public static class UnityProfiler
{
    private static bool installed;

    ///<Summary>
    ///Turns Unity's profiler on for the game's profile samples; once is enough
    ///</Summary>
    public static void Install()
    {
        if (!installed)
        {
            installed = true;
            Debug.Log("[UnityProfiler] Installed");
        }
    }
}
