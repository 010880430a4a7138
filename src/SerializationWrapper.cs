/*
 * Keeps a string-to-string dictionary in a singleton manager and hands it to the save system under
 * the DATABASE key. Load replaces the whole dictionary, falling back to an empty one when nothing
 * was saved.
 */
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;

[AutoImport(typeof(KoSerializationManager))]
public class SerializationWrapper : KoSingletonManager<SerializationWrapper>, ISavableSystem, ISaveData
{
    protected const string DATABASE = "DATABASE";

    protected Dictionary<string, string> database = new Dictionary<string, string>();

    public void Save(KoSavingContext context)
    {
        context.SaveObject(DATABASE, this.database);
    }

    public void Load(KoLoadingContext context)
    {
        this.database = context.LoadObject(DATABASE, new Dictionary<string, string>());
    }

    /// <summary>
    /// A missing key returns an empty string, so callers cannot tell a missing key from a stored
    /// empty value.
    /// </summary>
    public string GetString(string key)
    {
        if (this.database.ContainsKey(key))
        {
            return this.database[key];
        }

        return string.Empty;
    }

    public void SetString(string key, string value)
    {
        // The indexer adds a new key or overwrites an existing value.
        this.database[key] = value;
    }
}
