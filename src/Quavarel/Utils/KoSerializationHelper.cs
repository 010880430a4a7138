/*
 * Dispatches saving and loading for one object to that object's own methods, chosen by save-format
 * version. The constructor scans the object's instance methods for VersionedSaveMethod and
 * VersionedLoadMethod attributes and binds them into delegates keyed by each attribute's version.
 * Save and Load ask a virtual hook for the version, use fallbackSaveVersionFormat when the hook
 * returns null, and invoke the delegate stored for that version. Subclasses change version
 * selection by overriding the two hooks.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Quavarel.Managers;
using Quavarel.Utils;

namespace Quavarel.Utils
{
	using Debug = KoLogger;

	public class KoSerializationHelper : ISavableSystem, IEventListener
	{
		public const string LOG_CATEGORY = "Serialization";

		/// <summary>
		/// Several methods tagged with the same version share one entry as a multicast delegate and
		/// run one after another.
		/// </summary>
		protected Dictionary<Version, LoadMethodDelegate> loadMethods;
		protected Dictionary<Version, SaveMethodDelegate> saveMethods;

		/// <summary>
		/// The constructor does not set this. It must be assigned before Load, because the default
		/// load hook reads it. It must also be assigned before Save unless an override of
		/// GetVersionForSaveContext returns a version.
		/// </summary>
		public Version fallbackSaveVersionFormat;

		public object Helpee { get; protected set; }

		public delegate void SaveMethodDelegate(KoSavingContext context);
		public delegate void LoadMethodDelegate(KoLoadingContext context);

		public KoSerializationHelper(object helpee)
		{
			if(helpee == null)
			{
				throw new ArgumentNullException("helpee must have a non-null value");
			}
			this.Helpee = helpee;
			saveMethods = new Dictionary<Version, SaveMethodDelegate>();
			loadMethods = new Dictionary<Version, LoadMethodDelegate>();
			FindSaveMethods();
			FindLoadMethods();
		}

		public void Save(KoSavingContext context)
		{
			SaveMethodDelegate saveFunc;
			// With the default hook this is always fallbackSaveVersionFormat.
			Version version = GetVersionForSaveContext(context) ?? fallbackSaveVersionFormat;
			if(!saveMethods.TryGetValue(version, out saveFunc) || saveFunc == null)
			{
				Debug.LogError(LOG_CATEGORY, string.Format("[KoSerializationHelper] Save: Could not find save method for version {0}. Unable to save", version.AsString));
				// When no method is found, the context is returned with nothing written into it.
				return;
			}
			saveFunc(context);
			return;
		}

		public void Load(KoLoadingContext context)
		{
			LoadMethodDelegate loadFunc;
			Version version = GetVersionFromLoadContext(context) ?? fallbackSaveVersionFormat;
			Debug.Log(LOG_CATEGORY, "[KoSerializationHelper] Load: Last saved version was " + version.AsString);
			if(!loadMethods.TryGetValue(version, out loadFunc) || loadFunc == null)
			{
				// Marks the context so the caller can see that no load method ran.
				context.loadResult = LoadResult.ErrorOccuredUseBackup;
				Debug.LogError(LOG_CATEGORY, "[KoSerializationHelper] Load: Unable to find load method for version " + version.AsString);
				return;
			}
			loadFunc(context);
		}

		/// <summary>
		/// Returns a version object that represents a save format. Default implementation reads
		/// the save format version. Override to implement custom behavior.
		/// </summary>
		/// <returns>The version from load context.</returns>
		/// <param name="loadingContext">Loading context.</param>
		public virtual Version GetVersionFromLoadContext(KoLoadingContext loadingContext)
		{
			// Reads the "saveFormatVersion" entry as JSON, so stored text "3" becomes 3. A missing
			// entry yields fallbackSaveVersionFormat's own number, and text that is not a JSON
			// unsigned integer makes deserialization throw.
			return new Version(loadingContext.LoadObject<uint>("saveFormatVersion", fallbackSaveVersionFormat.AsUInt));
		}

		/// <summary>
		/// Returns a version object that represents a save format. Default implementation does nothing,
		/// returning <value>null</value>. Override to implement custom behavior.
		/// </summary>
		/// <returns>The version for save context.</returns>
		/// <param name="savingContext">Saving context.</param>
		public virtual Version GetVersionForSaveContext(KoSavingContext savingContext)
		{
			return null;
		}

		protected void FindSaveMethods()
		{
			// Clearing first means a repeated scan rebuilds the table instead of chaining the same
			// methods twice.
			saveMethods.Clear();
			MethodInfo[] methodInfoArray = Helpee.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			for(int i = 0; i < methodInfoArray.Length; ++i)
			{
				MethodInfo methodInfo = methodInfoArray[i];
				// A method that carries several of these attributes is registered once under each
				// attribute's version.
				object[] customAttributesArray = methodInfo.GetCustomAttributes(typeof(VersionedSaveMethod), true);
				for(int j = 0; j < customAttributesArray.Length; j++)
				{
					Delegate delegateMethod = null;
					VersionedSaveMethod customAttribute = customAttributesArray[j] as VersionedSaveMethod;
					try
					{
						// Binding throws when the method does not match the delegate's void
						// (KoSavingContext) signature, and such methods are logged and skipped.
						delegateMethod = Delegate.CreateDelegate(typeof(SaveMethodDelegate), Helpee, methodInfo);
					}
					catch
					{
						Debug.LogError(LOG_CATEGORY, string.Format("[KoSerializationHelper] Unable to create save delegate for function \"{0}\"", methodInfo.Name));
						continue;
					}
					if(customAttribute != null && delegateMethod != null)
					{
						if(saveMethods.ContainsKey(customAttribute.saveVersion))
						{
							// Combining keeps earlier-found methods first, so methods sharing a
							// version run in the order reflection returned them.
							saveMethods[customAttribute.saveVersion] = (SaveMethodDelegate)Delegate.Combine(saveMethods[customAttribute.saveVersion], (SaveMethodDelegate)delegateMethod);
						}
						else
						{
							saveMethods[customAttribute.saveVersion] = (SaveMethodDelegate)delegateMethod;
						}
					}
				}
			}
		}

		protected void FindLoadMethods()
		{
			loadMethods.Clear();
			MethodInfo[] methodInfoArray = Helpee.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			for(int i = 0; i < methodInfoArray.Length; ++i)
			{
				MethodInfo methodInfo = methodInfoArray[i];
				object[] customAttributesArray = methodInfo.GetCustomAttributes(typeof(VersionedLoadMethod), true);
				for(int j = 0; j < customAttributesArray.Length; ++j)
				{
					Delegate delegateMethod = null;
					VersionedLoadMethod customAttribute = customAttributesArray[j] as VersionedLoadMethod;
					try
					{
						// The same binding rule as for save methods applies here, against the void
						// (KoLoadingContext) signature.
						delegateMethod = Delegate.CreateDelegate(typeof(LoadMethodDelegate), Helpee, methodInfo);
					}
					catch
					{
						Debug.LogError(LOG_CATEGORY, string.Format("[KoSerializationHelper] Unable to create load delegate for function \"{0}\"", methodInfo.Name));
						continue;
					}
					if(customAttribute != null)
					{
						if(loadMethods.ContainsKey(customAttribute.saveVersion))
						{
							loadMethods[customAttribute.saveVersion] = (LoadMethodDelegate)Delegate.Combine(loadMethods[customAttribute.saveVersion], (LoadMethodDelegate)delegateMethod);
						}
						else
						{
							loadMethods[customAttribute.saveVersion] = (LoadMethodDelegate)delegateMethod;
						}
					}
				}
			}
		}
	}
}
