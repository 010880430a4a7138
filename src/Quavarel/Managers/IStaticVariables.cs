namespace Quavarel.Managers
{
    /// <summary>
    /// Read access to the tuning values of <see cref="StaticVariables"/>.
    /// </summary>
    public interface IStaticVariables
    {
        /// <summary>
        /// Each getter reads the tuning value stored under the given key as its own type.
        /// </summary>
        int GetInt(string key);

        float GetFloat(string key);

        bool GetBool(string key);

        double GetDouble(string key);
    }
}
