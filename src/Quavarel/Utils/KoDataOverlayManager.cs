/*
 * Abstract tool for building a list of overlay data entries from UI prefabs and saving or fetching
 * that list as PlayFab title data. One spare container always waits under newOverlayRoot. Adding
 * it moves it into the active list and creates a fresh spare. Saving collects each entry's Data,
 * serialises it to JSON, zips it and optionally encrypts it under a key built from the selected
 * input, the game version and the dev/prod switch. Loading reverses those steps and feeds each
 * element through the spare; subclasses supply the version and the cipher objects.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using PlayFab;
using Quavarel.Cryptography;
using Newtonsoft.Json;

namespace Quavarel.Utils
{
    public abstract class KoDataOverlayManager : KoBaseMonoBehaviour
    {
        #region constants

        #endregion

        #region inEditorAssignedVariables

        [SerializeField, Header("Active Overlays")]
        protected Transform overlayContainerRoot;

        [Header("New Overlays"), SerializeField]
        protected Transform newOverlayRoot;
        [SerializeField]
        protected GameObject newOverlayPrefab;
        protected OverlayEntryContainer newOverlayObject;

        /// <summary>
        /// Selects the OverlayInput whose prefab, type name and key every create, save and load
        /// uses, so it must be a valid index into overlayInputs.
        /// </summary>
        [Header("Overlay Options"), SerializeField]
        protected int overlayInputIndex;
        /// <summary>
        /// structureName is resolved to a type by name when loading, key is the base of the
        /// title-data key, and prefab must carry an IOverlayEntry component.
        /// </summary>
        [Serializable]
        public struct OverlayInput
        {
            public GameObject prefab;
            public string structureName;
            public string key;
            public string name;
        }

        [SerializeField]
        protected List<OverlayInput> overlayInputs;

        /// <summary>
        /// Title ID and secret pairs for the two environments. IsSourceDevelopment picks which pair
        /// playFabAdmin uses.
        /// </summary>
        [Header("PlayFab"), SerializeField]
        protected string playFabDevTitle;

        [SerializeField]
        protected string playFabDevSecret;

        [SerializeField]
        protected string playFabProdTitle;

        [SerializeField]
        protected string playFabProdSecret;

        #endregion

        #region variables

        protected List<OverlayEntryContainer> overlayContainers = new List<OverlayEntryContainer>();
        protected bool _isSourceDevelopment = true;
        protected PlayFabTools playFabAdmin = new PlayFabTools();
        /// <summary>
        /// Only the setter pushes credentials into playFabAdmin, so assign through the property
        /// rather than the field. Overlay keys treat !IsSourceDevelopment as the production flag.
        /// </summary>
        public bool IsSourceDevelopment
        {
            get { return _isSourceDevelopment; }
            set
            {
                _isSourceDevelopment = value;
                playFabAdmin.TitleID = (!value) ? this.playFabProdTitle : this.playFabDevTitle;
                playFabAdmin.SecretKey = (!value) ? this.playFabProdSecret : this.playFabDevSecret;
            }
        }

        /// <summary>
        /// Encryptor and Decryptor may return null, in which case data is stored zipped but not
        /// encrypted.
        /// </summary>
        public abstract Version GameVersion { get; }
        public abstract IEncryptor Encryptor { get; }
        public abstract IDecryptor Decryptor { get; }

        #endregion

        #region methods

        protected override void Start()
        {
            base.Start();

            // Goes through the property so playFabAdmin gets the dev credentials; the field
            // initialiser alone sets none.
            IsSourceDevelopment = true; // default

            // Needs overlayInputs and overlayInputIndex to be valid already, because the spare
            // wraps the selected input's prefab.
            this.CreateNewOverlayContainer();
        }

        /// <summary>
        /// Steps run in the order serialise, zip, encrypt, and LoadFromCloudSource undoes them in
        /// reverse. Only containers in the active list are saved, never the spare. An empty list
        /// still writes "[]" through the same steps.
        /// </summary>
        public virtual void SaveToCloudSource()
        {
            OverlayInput input = overlayInputs[overlayInputIndex];

            List<object> dataList = new List<object>();
            for (int i = 0; i < overlayContainers.Count; i++)
            {
                dataList.Add(overlayContainers[i].entry.Data);
            }

            string data = JsonConvert.SerializeObject(dataList, Formatting.Indented);
            data = KoTextTools.Zip(data);
            if (Encryptor != null)
            {
                data = Encryptor.Encrypt(data);
            }

            string key = KoAssetLoader.GetOverlayKey(input.key, GameVersion, !this.IsSourceDevelopment);
            playFabAdmin.SetTitleData(key, data, null);
        }

        public virtual void LoadFromCloudSource()
        {
            OverlayInput input = overlayInputs[overlayInputIndex];
            string key = KoAssetLoader.GetOverlayKey(input.key, GameVersion, !this.IsSourceDevelopment);

            // Clears before the request is sent, so a missing key or a failed fetch leaves the
            // list empty.
            ClearList();

            playFabAdmin.GetTitleData(
                (Dictionary<string, string> result) =>
                {
                    string data;
                    if (result != null && result.TryGetValue(key, out data))
                    {
                        try
                        {
                            if (Decryptor != null)
                            {
                                data = Decryptor.Decrypt(data);
                            }
                            data = KoTextTools.Unzip(data);
                            // Builds List<T> for the named type so the JSON elements deserialise
                            // as that type. Each element goes into the spare's entry and is
                            // committed by AddOverlayContainerToList, which creates the next
                            // spare.
                            var type = KoReflectionTools.GetTypeByName(input.structureName, false);
                            var listType = typeof(List<>).MakeGenericType(new Type[] { type });
                            var obj = JsonConvert.DeserializeObject(data, listType) as System.Collections.ICollection;
                            var enumerator = obj.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                newOverlayObject.entry.Data = enumerator.Current;
                                this.AddOverlayContainerToList();
                            }
                        }
                        catch
                        {
                            // Any failure in decrypting, unzipping, resolving the type or
                            // deserialising ends here. Entries added before the failure stay in
                            // the list.
                            KoLogger.LogError(string.Format("Unable to deserialize type \"{0}\" in file \"{1}\"",
                                input.structureName,
                                input.key));
                        }
                    }
                    else
                    {
                        KoLogger.LogError(string.Format("Unable to get overlay data for key \"{0}\"",
                            key));
                    }
                }, null);
        }

        /// <summary>
        /// Destroys any existing spare first so only one exists. The container prefab needs an
        /// OverlayEntryContainer component and the input prefab an IOverlayEntry component.
        /// </summary>
        public void CreateNewOverlayContainer()
        {
            // First check for pre-existing container for "new" purposes
            if (newOverlayObject && newOverlayObject.gameObject)
            {
                Destroy(newOverlayObject.gameObject);
                newOverlayObject = null;
            }
            GameObject go = Instantiate(newOverlayPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.SetParent(newOverlayRoot, false);
            this.newOverlayObject = go.GetComponent<OverlayEntryContainer>();
            this.newOverlayObject.Initialize(this);
            this.newOverlayObject.CanRemoveFromOverlay = false;
            this.newOverlayObject.CanAddToOverlay = true;

            // Next create the wrapped overlay item
            go = Instantiate(this.overlayInputs[overlayInputIndex].prefab, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.SetParent(newOverlayObject.transform, false);
            // Places the entry before the container's other children so it comes first in layout
            // order.
            go.transform.SetAsFirstSibling();
            IOverlayEntry entry = go.GetComponent<IOverlayEntry>();
            this.newOverlayObject.entry = entry;
        }

        /// <summary>
        /// Moves the spare into the active list and under overlayContainerRoot, hides its add
        /// button and shows its remove button, then makes a new spare. Does nothing while there is
        /// no spare.
        /// </summary>
        public void AddOverlayContainerToList()
        {
            if (this.newOverlayObject != null)
            {
                this.overlayContainers.Add(this.newOverlayObject);
                this.newOverlayObject.transform.SetParent(overlayContainerRoot, false);
                this.newOverlayObject.CanAddToOverlay = false;
                this.newOverlayObject.CanRemoveFromOverlay = true;
                this.newOverlayObject = null;

                this.CreateNewOverlayContainer();
            }
        }

        /// <summary>
        /// Acts only on containers in the active list. The spare is never in that list, so it
        /// cannot be removed this way.
        /// </summary>
        public void RemoveOverlayContainerFromList(OverlayEntryContainer container)
        {
            if (container && container.gameObject && overlayContainers.Contains(container))
            {
                this.overlayContainers.Remove(container);
                Destroy(container.gameObject);
            }
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, but the list is emptied at once.
        /// </summary>
        public void ClearList()
        {
            for (int i = 0; i < overlayContainers.Count; i++)
            {
                var container = overlayContainers[i];
                if (container && container.gameObject)
                {
                    Destroy(container.gameObject);
                }
            }
            this.overlayContainers.Clear();
        }

        #endregion
    }
}
