using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Quavarel;
using Quavarel.Extensions.RichString;
using Quavarel.Managers;
using Quavarel.Sideloading;
using Newtonsoft.Json;
using System.Collections;
using Quavarel.Utils;

namespace Quavarel
{
    public class KoAssetLoader
    {
        public static readonly char[] SPRITE_ATLAS_DELIMITERS = { '@' };
        public static IOverlaySource overlaySource = null;
        public static Version overlayVersion = null;
        public static bool isOverlaySourceProduction = false;

        [System.Diagnostics.ConditionalAttribute("ALLOW_ATTRIBUTE_VALIDATORS")]
        public static void ValidateCollection(ICollection collection)
        {
            ValidatableLocalizationID.ValidateCollection(collection);
        }

        public static bool HasInternetConnectionViaSideloader { get { return KoSingletonManager<KoSideloader>.Exists && KoSingletonManager<KoSideloader>.Get.PrimaryCatalogue != null; } }

        public static string GetOverlayKey(string key, Version version, bool production)
        {
            return string.Format("{0}_overlay_{1}_{2}", key, version.AsString, (production ? "Prod" : "Dev"));
        }

        public static T LoadAsset<T>(string path) where T: UnityEngine.Object
        {
            return Resources.Load<T>(path);
        }

        public static List<T> LoadAssets<T>(string path) where T : ScriptableObject
        {
            KoScriptableObjectList objectList = LoadAsset<KoScriptableObjectList>(path);
            List<T> output = new List<T>();
            if (objectList != null)
            {
                for (int i = 0; i < objectList.assets.Count; i++)
                {
                    T asset = objectList.assets[i] as T;
                    if (asset != null)
                    {
                        output.Add(asset);
                    }
                    else
                    {
                        Debug.LogWarning("[AssetLoader] LoadAssets: unable to pull subasset from path \"<i>" + path + "\"</i>");
                    }
                }
            }
            else
            {
                Debug.LogError("[AssetLoader] LoadAssets: unable to load asset at path \"<i>" + path + "\"</i>");
            }

            return output;
        }

        public static T LoadJSONData<T>(string key, T fallback = default(T))
        {
            T output = fallback;
            string jsonString = null;
            if (KoSingletonManager<KoSideloadingCache>.Exists)
            {
                jsonString = KoSingletonManager<KoSideloadingCache>.Get.GetText(key);
            }
            if (string.IsNullOrEmpty(jsonString))
            {
                TextAsset textAsset = LoadAsset<TextAsset>(key);
                if (textAsset != null)
                {
                    jsonString = textAsset.text;
                }
                else
                {
                    Debug.LogErrorFormat("{0} LoadJSONData: could not get from cache and asset \"{1}\" does not exist in Resources", RichString.bold("[KoAssetLoader]"), RichString.italics(key));
                }
            }

            if (!string.IsNullOrEmpty(jsonString))
            {
                output = JsonConvert.DeserializeObject<T>(jsonString);
            }

            if (output is ICollection)
                ValidatableLocalizationID.ValidateCollection(output as ICollection);

            return output;
        }

        public static List<T> LoadJSONList<T>(string key, bool allowOverlay = true, bool isPath = true)
        {
            List<T> output = new List<T>();
            string jsonString = null;
            if (isPath)
            {
                if (KoSingletonManager<KoSideloadingCache>.Exists)
                {
                    jsonString = KoSingletonManager<KoSideloadingCache>.Get.GetText(key);
                }
                if (string.IsNullOrEmpty(jsonString))
                {
                    TextAsset textAsset = LoadAsset<TextAsset>(key);
                    if (textAsset != null)
                    {
                        jsonString = textAsset.text;
                    }
                    else
                    {
                        Debug.LogErrorFormat("{0} LoadJSONList: could not get from cache and asset \"{1}\" does not exist in Resources", RichString.bold("[KoAssetLoader]"), RichString.italics(key));
                    }
                }
            }
            else if (string.IsNullOrEmpty(key))
            {
                Debug.LogErrorFormat("{0} LoadJSONList: No Data was given", RichString.bold("[KoAssetLoader]"));
            }
            else
            {
                jsonString = key;
            }

            try
            {
                output = JsonConvert.DeserializeObject<List<T>>(jsonString);
            }
            catch
            {
                output = new List<T>();
            }

            if (allowOverlay && overlaySource != null)
            {
                List<T> outputOverlay = LoadOverlayList<T>(key);
                if (outputOverlay != null && outputOverlay.Count > 0)
                {
                    MergeWithOverlayList(output, outputOverlay);
                }
            }
            ValidatableLocalizationID.ValidateCollection(output);
            return output;
        }

        public delegate TKey InferDictionaryKey<TKey, TValue>(TValue obj);
        public static Dictionary<TKey, TValue> LoadJSONDictionary<TKey, TValue>(string key, InferDictionaryKey<TKey, TValue> inferDictionaryKey, bool allowOverlay = true)
        {
            Dictionary<TKey, TValue> output = new Dictionary<TKey, TValue>();
            List<TValue> regularList = LoadJSONList<TValue>(key, allowOverlay, true);
            if (inferDictionaryKey != null)
            {
                if (regularList != null)
                {
                    for (int i = 0; i < regularList.Count; i++)
                    {
                        TValue thing = regularList[i];
                        TKey inferredKey = inferDictionaryKey(thing);
                        output[inferredKey] = thing;
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("{0} LoadJSONDictionary: no InferDictionaryKey delegate was provided", RichString.bold("[KoAssetLoader]"));
            }
            ValidatableLocalizationID.ValidateCollection(output.Keys);
            return output;
        }

        public static void MergeWithOverlayList<T>(List<T> originalList, List<T> overlayList)
        {
            if (originalList != null && overlayList != null)
            {
                bool iMergableOverlay = typeof(IMergable<T>).IsAssignableFrom(typeof(T));
                if (iMergableOverlay)
                {
                    for (int overlayItr = 0; overlayItr < overlayList.Count; overlayItr++)
                    {
                        T overlayItem = overlayList[overlayItr];
                        if (overlayItem != null)
                        {
                            bool merged = false;
                            for (int c = 0; c < originalList.Count; c++)
                            {
                                IMergable<T> iMergableRecord = originalList[c] as IMergable<T>;
                                if (iMergableRecord != null && iMergableRecord.IsMergableWith(overlayItem))
                                {
                                     T mergedItem = iMergableRecord.MergeWith(overlayItem);
                                     if (mergedItem != null)
                                     {
                                            merged = true;
                                            originalList[c] = mergedItem;
                                            break;
                                     }
                                }
                            }

                            if (!merged)
                            {
                                originalList.Add(overlayItem);
                            }
                        }
                    }
                }
                else
                {
                    originalList.AddRange(overlayList);
                }
            }
        }

        public static List<T> LoadOverlayList<T>(string key)
        {
            List<T> overlayList = null;

            if (overlaySource != null)
            {
                string overlayDataKey = GetOverlayKey(key, overlayVersion, isOverlaySourceProduction);
                string jsonData = overlaySource.GetDataOverlay(overlayDataKey);
                if (!string.IsNullOrEmpty(jsonData))
                {
                    try
                    {
                        overlayList = JsonConvert.DeserializeObject<List<T>>(jsonData);
                    }
                    catch
                    {
                        Debug.LogErrorFormat("{0} LoadJSONList: could not deserialize overlay data \"{1}\"", RichString.bold("[KoAssetLoader]"), RichString.italics(key));
                    }
                }
            }

            if (overlayList == null)
                overlayList = new List<T>();
            return overlayList;
        }

        public static int GetAssetVersion(string path)
        {
            int version = 0;
            KoScriptableObjectList objectList = LoadAsset<KoScriptableObjectList>(path);
            if (objectList != null)
            {
                version = objectList.version;
            }

            return version;
        }

        public static Sprite LoadSprite(string spriteName)
        {
            string[] atlasNameAndSpriteName = spriteName.Split(SPRITE_ATLAS_DELIMITERS, 2);
            if (atlasNameAndSpriteName != null && atlasNameAndSpriteName.Length >= 2)
            {
                return LoadSpriteFromAtlas(atlasNameAndSpriteName[1], atlasNameAndSpriteName[0]);
            }

            Sprite output = null;

            #if UNITY_IOS || UNITY_ANDROID
            if (KoSingletonManager<KoSideloadingCache>.Exists)
            {
                Texture2D downloadedTexture = KoSingletonManager<KoSideloadingCache>.Get.GetTexture(spriteName);
                if (downloadedTexture)
                {
                    output = Sprite.Create(downloadedTexture, new Rect(0f, 0f, downloadedTexture.width, downloadedTexture.height), new Vector2(0.5f, 0.5f));
                }
            }
            #endif

            if (!output)
            {
                output = Resources.Load<Sprite>(spriteName);
                if (output == null)
                {
                    Debug.LogErrorFormat("{0} LoadSprite: no downloader found and asset \"{1}\" does not exist in Resources", RichString.bold("[KoAssetLoader]"), RichString.italics(spriteName));
                }
            }
            return output;
        }

        public static Sprite LoadSpriteFromAtlas(string atlasPath, string spriteName)
        {
            Sprite output = null;
            if (string.IsNullOrEmpty(atlasPath))
            {
                output = LoadSprite(spriteName);
            }
            else
            {
                if (KoSingletonManager<KoPrefabLoader>.Exists)
                {
                    output = KoSingletonManager<KoPrefabLoader>.Get.LoadSpriteFromSteamingAssets(atlasPath, spriteName);
                }

                if (output == null)
                {
                    Sprite[] atlas = Resources.LoadAll<Sprite>(atlasPath);
                    if (atlas != null)
                    {
                        for (int i = 0; i < atlas.Length; i++)
                        {
                            if (atlas[i].name == spriteName)
                            {
                                output = atlas[i];
                                break;
                            }
                        }
                    }
                }
            }

            return output;
        }

        public static void LoadSpriteFromAtlas(string atlasPath, string spriteName, Action<Sprite> callback)
        {
            if (KoSingletonManager<KoPrefabLoader>.Exists)
            {
                KoSingletonManager<KoPrefabLoader>.Get.LoadSpriteFromSteamingAssets(atlasPath, spriteName, callback);
            }
            else
            {
                callback(LoadSpriteFromAtlas(atlasPath, spriteName));
            }
        }

        public static bool ZipDirectory(string inputDirectory, string outputZip, string filter = "")
        {
            bool success = true;
            try
            {
                var fz = new FastZip();
                fz.CreateZip(outputZip, inputDirectory, true, filter);
            }
            catch
            {
                success = false;
            }
            return success;
        }

        public static List<KoZippedFile> UnzipFile(string filePath)
        {
            byte[] bytes = null;
            if (File.Exists(filePath))
            {
                bytes = File.ReadAllBytes(filePath);
                return UnzipFile(bytes);
            }
            return null;
        }


        public static List<KoZippedFile> UnzipFile(byte[] source)
        {
            List<KoZippedFile> files = new List<KoZippedFile>();
            using (ZipInputStream zis = new ZipInputStream(new MemoryStream(source)))
            {
                ZipEntry entry;
                while ((entry = zis.GetNextEntry()) != null)
                {
                    if (entry.IsFile)
                    {
                        KoZippedFile file = new KoZippedFile();

                        file.name = entry.Name;
                        file.creationTime = entry.DateTime;
                        file.size = entry.Size;

                        if (file.size < 0)
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                zis.CopyTo(ms);
                                file.data = ms.ToArray();
                            }
                            file.size = file.data.Length;
                        }
                        else
                        {
                        file.data = new byte[file.size];

                        int offset = 0;
                        int readed = 0;
                        do
                        {
                            int toRead = Math.Min(4096, (int)file.size - offset);
                            readed = zis.Read(file.data, offset, toRead);
                            offset += readed;
                        } while (readed > 0);
                        }

                        try
                        {
                            file.source = System.Text.Encoding.UTF8.GetString(file.data);
                        }
                        catch
                        {
                            file.source = null;
                        }

                        files.Add(file);
                    }
                }

                zis.Close();
            }
            return files;
        }

        public static Sprite CreateSpriteForTexture(Texture texture)
        {
            Texture2D texture2D = texture as Texture2D;
            Sprite output = null;
            if (texture2D != null)
            {
                output = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
            }

            return output;
        }
    }
}
