/*
 * A serializable description of one UI entity: its ID, category, entity type, block mode, and the
 * Resources path of its prefab. The prefab is loaded on first access during play and cached, and
 * it is never serialized.
 */
using System;
using UnityEngine;
using Quavarel.UI;

public class UIPrototypeData : IUIPrototype
{
    [SerializeField]
    protected string id;

    [SerializeField]
    protected string category;

    [SerializeField]
    protected UIEntityType entityType;

    [NonSerialized]
    protected GameObject prefab;

    [SerializeField]
    public string prefabID;

    public string ID
    {
        get { return id; }
        set { id = value; }
    }

    public string Category
    {
        get { return category; }
        set { category = value; }
    }

    public UIEntityType EntityType
    {
        get { return entityType; }
        set { entityType = value; }
    }

    public object Prefab
    {
        get
        {
            // Loads only in play mode; outside play it returns whatever is already cached. If
            // nothing is found at prefabID, the field stays null and the next access tries again.
            if (prefab == null && Application.isPlaying)
            {
                prefab = Resources.Load<GameObject>(prefabID);
            }
            return prefab;
        }
    }

    public PopupBlockMode BlockMode { get; set; }
}
