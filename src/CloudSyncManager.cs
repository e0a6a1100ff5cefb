/*
 * Keeps the local user's fields that carry a CloudSyncFlag attribute in step with the cloud user
 * record, merging each value by a per-field mode in each direction. The constructor scans the
 * local user's public fields once and indexes their flags by cloud key. InitCustomerSyncMethod
 * then registers fixed array lengths and custom handlers for keys that need them, and hooks the
 * login manager's upload, download and rollback events. SyncDataToCloud writes merged local values
 * into the cloud user. SyncDataToClient runs a coroutine that waits for global init, merges cloud
 * values into the local user and the DB store, then fires the caller's callback.
 * CoverWithServerData copies cloud values over local ones whatever the mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// The constructor stores itself in the static Instance, so the most recently created object is the
/// one other code reaches through it.
/// </summary>
public class CloudSyncManager
{
	 
	/// <summary>
	/// Set by each SyncDataToClient call, invoked at the end of the download coroutine and then
	/// cleared, so a stored callback fires at most once.
	/// </summary>
	private Action m_LoadServerDataCallback;

	public static CloudSyncManager Instance;

	/// <summary>
	/// Flags keyed by their CloudKey. Dictionary.Add throws on a repeated key, so two fields
	/// declaring the same CloudKey make construction fail.
	/// </summary>
	private Dictionary<string, CloudSyncFlag > m_cloudSyncFlagMap = new Dictionary<string, CloudSyncFlag>();
	/// <summary>
	/// Download and upload handlers for flags whose mode is Customer. AddCustomerSyncMethod fills
	/// both maps with the same key.
	/// </summary>
	private Dictionary<string, Action > m_customerSyncToClientMap = new Dictionary<string, Action>();
	private Dictionary<string, Action > m_customerSyncToServerMap = new Dictionary<string, Action>();
	/// <summary>
	/// Fixed element counts for int[] fields, keyed by cloud key. Every array merge and
	/// CoverWithServerData index this map directly, so an int[] field without an entry throws
	/// KeyNotFoundException there.
	/// </summary>
	private Dictionary<string, int> m_arraySizeMap = new Dictionary<string, int>();

	public CloudSyncManager()
	{
		Instance = this;
		// Init reads LocalUser.Current, so that user must exist before this manager is
		// constructed.
		Init();
	}

	void Init()
	{
		// GetFields() without binding flags returns only public fields, so private fields and
		// properties are never registered.
		List<FieldInfo> fieldInfoList = LocalUser.Current.GetType().GetFields().ToList();
		foreach (FieldInfo fi in fieldInfoList)
		{
			// Only the first attribute returned is tested, so a field whose first attribute is not
			// a CloudSyncFlag is skipped even if it carries one.
			object[] attArr = fi.GetCustomAttributes (false).ToArray ();
			if (attArr.Length > 0) {
				CloudSyncFlag csf  = attArr [0] as CloudSyncFlag;
				if (csf != null) {
					// The flag remembers its field so both sync directions can read and write it
					// later through reflection.
					csf.Property = fi;
					m_cloudSyncFlagMap.Add (csf.CloudKey, csf);
				}
			} 
		}
	}

	/// <summary>
	/// Both maps use Add, so registering the same cloud key twice throws.
	/// </summary>
	public void AddCustomerSyncMethod(string cloudkey, Action toClient, Action toCloud)
	{
		m_customerSyncToClientMap.Add (cloudkey, toClient);
		m_customerSyncToServerMap.Add (cloudkey, toCloud);
	}

	public void AddArraySize(string cloudkey, int size)
	{
		m_arraySizeMap.Add (cloudkey, size);
	}

	/// <summary>
	/// Walks every registered flag, reads the local field value and writes a result into the cloud
	/// user under the flag's CloudKey according to UploadMode. The map key equals CloudKey, so
	/// Get&lt;T&gt;(key) reads the same cloud entry that is written.
	/// </summary>
	public void SyncDataToCloud()
	{
		foreach (string key in m_cloudSyncFlagMap.Keys)
		{
			CloudSyncFlag csf = m_cloudSyncFlagMap [key];
			object val = csf.Property.GetValue (LocalUser.Current);
			switch (csf.UploadMode)
			{
			// UseBetter keeps the larger value. For example, a local 7 and a cloud 5 write 7,
			// while a local 3 and a cloud 5 write 5.
			case CloudSyncMode.UseBetter:
				// A null local value skips the write and leaves the cloud entry as it is. The same
				// holds in the UseLower and UseClient cases.
				if (val != null) {
					if (csf.Property.FieldType == typeof(int))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = Math.Max(Convert.ToInt32 (val), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
					if (csf.Property.FieldType == typeof(long))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = Math.Max(Convert.ToInt32 (val), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
					if (csf.Property.FieldType == typeof(float))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = Math.Max(Convert.ToInt32 (val), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
					// Arrays travel as strings. The cloud string is parsed to the registered size,
					// merged element by element, and the result, always of that size, is written
					// back as a string. For example, with size 3, local {2,0,1} and cloud {1,3,1}
					// give {2,3,1}. Slots past the end of the local array stay 0.
					if (csf.Property.FieldType == typeof(int[]))
                    {
                        int size = m_arraySizeMap[key];
                        int[] valArr = val as int[];
                        int[] cloudValArr = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
                        int[] newValArr = new int[size];
                        for (int i = 0; i < valArr.Length; i++)
                        {
                            if (i < cloudValArr.Length)
                            {
                                newValArr[i] = Math.Max(valArr[i], cloudValArr[i]);
                            }
                            else
                            {
                                if (newValArr.Length <= i)
                                    break;
                                newValArr[i] = valArr[i];
                            }
                        }
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = StringHelper.TransArrayIntToString(newValArr);
					}
				}
				break;
			// UseLower mirrors UseBetter with Math.Min. A local 7 and a cloud 5 write 5.
			case CloudSyncMode.UseLower:
				if (val != null) {
					if (csf.Property.FieldType == typeof(int))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = Math.Min(Convert.ToInt32 (val), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
					if (csf.Property.FieldType == typeof(long))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = Math.Min(Convert.ToInt32 (val), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
					if (csf.Property.FieldType == typeof(float))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = Math.Min(Convert.ToInt32 (val), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
					if (csf.Property.FieldType == typeof(int[]))
                    {
                        int size = m_arraySizeMap[key];
						int[] valArr = val as int[];
                        int[] cloudValArr = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
						int[] newValArr = new int[size];
						for (int i = 0; i < valArr.Length; i++)
						{
                            if (i < cloudValArr.Length)
							{
                                newValArr[i] = Math.Min(valArr[i], cloudValArr[i]);
							}
							else
							{
								if (newValArr.Length <= i)
									break;
								newValArr[i] = valArr[i];
							}
						}
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = StringHelper.TransArrayIntToString(newValArr);
					}
				}
				break;
			// UseClient overwrites the cloud entry with the local value. Only int, long, float and
			// string are handled here; other field types leave the cloud untouched.
			case CloudSyncMode.UseClient:
				if (val != null) {
					if (csf.Property.FieldType == typeof(int))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = (int)val;
					if (csf.Property.FieldType == typeof(long))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = (long)val;
					if (csf.Property.FieldType == typeof(float))
						CloudLoginManager.Instance.CurrentUser [csf.CloudKey] = (float)val;
					if (csf.Property.FieldType == typeof(string))
						CloudLoginManager.Instance.CurrentUser[csf.CloudKey] = val.ToString();
				}
				break;
			// Customer delegates to the registered upload handler, which reads and writes the
			// cloud user itself. A key with no handler is only logged.
			case CloudSyncMode.Customer:
				if (m_customerSyncToServerMap.ContainsKey (csf.CloudKey)) {
					m_customerSyncToServerMap [csf.CloudKey].Invoke ();
				} else {
					Debug.LogError ("[Sync]Key = " + csf.CloudKey + " not found!");
				}
				break;
			}
		}
	}

	/// <summary>
	/// Returns at once. The merge runs as a coroutine on BaseApplication.BaseSingleton, and the
	/// callback runs only after every key has been processed.
	/// </summary>
	public  void SyncDataToClient(Action callback)
	{
		m_LoadServerDataCallback = callback;
		BaseApplication.BaseSingleton.StartCoroutine(_SyncDataToClient());
	}
	 
	IEnumerator _SyncDataToClient()
	{
		// Polls once per frame until global initialisation finishes, so local data is loaded
		// before any merge reads it.
		while (!GlobalVars.InitFinished)
			yield return 0;

		// Each key is merged inside its own try block, and the coroutine yields one frame after
		// each key, so N flags take at least N frames. A failure in one key is logged and the
		// remaining keys still run.
		foreach (string key in m_cloudSyncFlagMap.Keys)
		{
		    try
		    {
				CloudSyncFlag csf = m_cloudSyncFlagMap [key];
				object val = csf.Property.GetValue (LocalUser.Current);
				switch (csf.DownloadMode)
				{
				// UseBetter writes the larger of the local and cloud values both to the field and
				// to DB. The DB entry is stored under the field name, not the cloud key.
				case CloudSyncMode.UseBetter:
					if (csf.Property.FieldType == typeof(int)) {
						int newVal = Math.Max (Convert.ToInt32 (val), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetInt (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(long)) {
						long newVal = Math.Max (Convert.ToInt64 (val), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetFloat (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(float)) {
						float newVal = Math.Max (Convert.ToSingle (val), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetFloat (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(int[]))
					{
						int size = m_arraySizeMap [key];
						int[] valArr = val as int[];
						int[] cloudarr = StringHelper.TransStringToIntArray (CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
						// An empty local array is replaced by zeros of the cloud length, so the
						// max takes the cloud values. For example, local {} and cloud {1,2} give
						// {1,2}. A non-empty local array is updated in place before being set
						// back.
						if (valArr.Length == 0)
						{
							valArr = new int[cloudarr.Length];
						}
						for (int i = 0; i < cloudarr.Length ; i++)
						{
							valArr [i] = Math.Max (valArr [i], cloudarr [i]);
						}
						csf.Property.SetValue (LocalUser.Current, valArr);
						DB.SetIntArray (csf.Property.Name, valArr);
					}
					break;
				// UseLower is the same as UseBetter with Math.Min, so a local 7 and a cloud 5
				// store 5 in the field and in DB.
				case CloudSyncMode.UseLower:
					if (csf.Property.FieldType == typeof(int)) {
						int newVal = Math.Min (Convert.ToInt32 (val), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetInt (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(long)) {
						long newVal = Math.Min (Convert.ToInt64 (val), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetFloat (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(float)) {
						float newVal = Math.Min (Convert.ToSingle (val), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetFloat (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(int[]))
					{
						int size = m_arraySizeMap [key];
						int[] valArr = val as int[];
						int[] cloudarr = StringHelper.TransStringToIntArray (CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
						if (valArr.Length == 0)
						{
							valArr = new int[cloudarr.Length];
						}
						for (int i = 0; i < cloudarr.Length ; i++)
						{
							valArr [i] = Math.Min (valArr [i], cloudarr [i]);
						}
						csf.Property.SetValue (LocalUser.Current, valArr);
						DB.SetIntArray (csf.Property.Name, valArr);
					}
					break;
				// UseServer replaces the local value with the cloud one for int, long, string and
				// float. int[] fields are not handled in this mode.
				case CloudSyncMode.UseServer:
					if (csf.Property.FieldType == typeof(int)) {
						int newVal = CloudLoginManager.Instance.CurrentUser.Get<int>(key);
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetInt (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(long)) {
						long newVal = CloudLoginManager.Instance.CurrentUser.Get<long>(key);
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetFloat (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(string)) {
						string newVal = CloudLoginManager.Instance.CurrentUser.Get<string>(key);
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetString (csf.Property.Name, newVal);
					}
					if (csf.Property.FieldType == typeof(float)) {
						float newVal = CloudLoginManager.Instance.CurrentUser.Get<float>(key);
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetFloat (csf.Property.Name, newVal);
					}
					break;
				// Mix trusts the local value only if it equals the cloud value plus the delta kept
				// in DB under "<field name>_Change". For example, cloud 100, delta 20 and local
				// 120 keep 120, while local 130 falls back to 100. The delta entry is deleted
				// afterwards.
				case CloudSyncMode.Mix:
					if (csf.Property.FieldType == typeof(int)) {
						string diff = csf.Property.Name + "_Change";
						int val2 = DB.GetInt (diff, 0);
						int valServer = CloudLoginManager.Instance.CurrentUser.Get<int> (key);
						int valClinet = (int)val;
						int newVal = valClinet == val2 + valServer ? valClinet : valServer;
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetInt (csf.Property.Name, newVal);
						DB.DeleteKey (diff);
					} else if (csf.Property.FieldType == typeof(long)) {
						string diff = csf.Property.Name + "_Change";
						long val2 = DB.GetInt (diff, 0);
						long valServer = CloudLoginManager.Instance.CurrentUser.Get<long> (key);
						long valClinet = (long)val;
						long newVal = valClinet == val2 + valServer ? valClinet : valServer;
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetLong (csf.Property.Name, newVal);
						DB.DeleteKey (diff);
					} else if (csf.Property.FieldType == typeof(float)) {
						string diff = csf.Property.Name + "_Change";
						float val2 = DB.GetInt (diff, 0);
						float valServer = CloudLoginManager.Instance.CurrentUser.Get<float> (key);
						float valClinet = (float)val;
						float newVal = valClinet == val2 + valServer ? valClinet : valServer;
						csf.Property.SetValue (LocalUser.Current, newVal);
						DB.SetFloat (csf.Property.Name, newVal);
						DB.DeleteKey (diff);
					} else if (csf.Property.FieldType == typeof(int[])) {
						string diff = csf.Property.Name + "_Change";
						int size = m_arraySizeMap [key];
						int[] valClinetArr = val as int[];
						int[] valServerArr = StringHelper.TransStringToIntArray (CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
						int[] val2Arr = DB.GetIntArray (diff, 0, size);
						// Walks the cloud array: while each local element equals delta plus cloud,
						// it is kept. At the first mismatch the whole cloud array replaces the
						// local one. For example, cloud {1,2}, delta {1,0} and local {2,2} keep
						// {2,2}, but local {2,3} become {1,2}. An empty local array takes the
						// cloud array.
						if (valClinetArr.Length > 0) {
							for (int i = 0; i < valServerArr.Length; i++) {
								int valtmp = val2Arr [i] + valServerArr [i];
								if (valClinetArr [i] != valtmp) {
									valClinetArr = valServerArr;
									break;
								}
								valClinetArr [i] = valtmp;
							}
						} else {
							valClinetArr = valServerArr;
						}
						csf.Property.SetValue (LocalUser.Current, valClinetArr);
						DB.SetIntArray (csf.Property.Name, valClinetArr);
						DB.DeleteKey (diff);
					}
					break;
				// Customer delegates to the registered download handler. A key with no handler is
				// only logged.
				case CloudSyncMode.Customer:
					if (m_customerSyncToClientMap.ContainsKey (csf.CloudKey)) {
						m_customerSyncToClientMap [csf.CloudKey].Invoke ();
					} else {
						Debug.LogError ("[Sync]Key = " + csf.CloudKey + " not found!");
					}
					break;
				}
            }
            catch 
		    {
                // The bare catch swallows any exception from this key's merge, logs the key, and
                // lets the loop move on to the next key.
                Debug.LogError("自动同步错误，请检查LocalUser中的配置 " + key);
            }
			yield return 0;
		}
		// Runs once after all keys, then clears the field so the same callback cannot run again.
		if (m_LoadServerDataCallback != null)
			m_LoadServerDataCallback ();
		m_LoadServerDataCallback = null;
		yield return 0;
	}

	/// <summary>
	/// Runs synchronously and ignores UploadMode and DownloadMode: for every flag the cloud value
	/// replaces the local field and its DB entry. It does not wait for global initialisation the
	/// way the coroutine does.
	/// </summary>
	public void CoverWithServerData()
	{
		foreach (string key in m_cloudSyncFlagMap.Keys)
		{
			CloudSyncFlag csf = m_cloudSyncFlagMap [key];
			if (csf.Property.FieldType == typeof(int))
			{
				int newVal = CloudLoginManager.Instance.CurrentUser.Get<int> (key);
				csf.Property.SetValue (LocalUser.Current, newVal);
				DB.SetInt (csf.Property.Name, newVal);
			}
			else if (csf.Property.FieldType == typeof(long))
			{
				long newVal = CloudLoginManager.Instance.CurrentUser.Get<long> (key);
				csf.Property.SetValue (LocalUser.Current, newVal);
				DB.SetFloat (csf.Property.Name, newVal);
			}
			else if (csf.Property.FieldType == typeof(float))
			{
				float newVal = CloudLoginManager.Instance.CurrentUser.Get<float> (key);
				csf.Property.SetValue (LocalUser.Current, newVal);
				DB.SetFloat (csf.Property.Name, newVal);
			}
			else if (csf.Property.FieldType == typeof(int[]))
			{
				int[] newVal = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string> (key), m_arraySizeMap[key]);
				csf.Property.SetValue (LocalUser.Current, newVal);
				DB.SetIntArray (csf.Property.Name, newVal);
			}
			else
			{
				// For types other than int, long, float and int[], only the DB string is written;
				// the in-memory field keeps its current value.
				DB.SetString(csf.Property.Name,CloudLoginManager.Instance.CurrentUser.Get<string>(key));
			}
		}
	}
	/// <summary>
	/// Must run after CloudLoginManager.Instance exists. A second call subscribes the events again
	/// and then throws at the first AddArraySize, because the key is already present.
	/// </summary>
	public void InitCustomerSyncMethod()
	{
		CloudLoginManager.Instance.OnUploadDataToServer += Instance_OnUploadDataToServer;
		CloudLoginManager.Instance.OnDownloadDataFromServer += Instance_OnDownloadDataToClient;
		CloudLoginManager.Instance.OnRollbackDataFromServer += Instance_OnRollbackDataFromServer;
		// Sizes used when array strings are parsed and merged. These keys must match the CloudKey
		// of the corresponding int[] fields.
		AddArraySize ("Stars", CapsConfig.TotalStageCount);
		AddArraySize ("Scores", CapsConfig.TotalStageCount);
		AddArraySize ("RiddleStars", RiddleManager.MAX_LEVEL*3);
		AddArraySize ("RiddleScores",  RiddleManager.MAX_LEVEL*3);
		AddArraySize ("RiddleProgress",  RiddleManager.MAX_LEVEL);
		AddArraySize ("RiddleRewardProgress",  RiddleManager.MAX_LEVEL);
		AddArraySize ("ActivityLevelRewardGet",  ActivityManager.MAX_LEVEL);
		AddArraySize ("HasBuyGiftBags", CapsConfig.GiftBags.Count);
		AddArraySize ("HasBuyNewGiftBags", 100);
		AddArraySize ("HasPassedChallenge", 5);
		// Download passes the cloud pet string to PetManager. Upload replaces the cloud string
		// with whatever GetBetterPetStr builds from it.
		AddCustomerSyncMethod("Pets", new Action(() => {
			PetManager.Singleton.LoadServerPets(CloudLoginManager.Instance.CurrentUser.Pets);
		}), new Action(() => {
			CloudLoginManager.Instance.CurrentUser.Pets = PetManager.Singleton.GetBetterPetStr(CloudLoginManager.Instance.CurrentUser.Pets);
		}));

		// Download does nothing for this key. Upload writes the pets used in the challenge as a
		// comma-separated list of their int values.
		AddCustomerSyncMethod("PetInChallenge", new Action(() => {

		}), new Action(() => {
			// Default used when no pet is recorded. Otherwise the list is rebuilt, so pets with
			// values 1 and 4 give "1,4".
			string pets="0,0,0";
			if (PetManager.Singleton.PetsUsedInChallenge.Count>0)
			{
				pets = string.Empty;
				foreach(PetEnum pet in PetManager.Singleton.PetsUsedInChallenge)
				{
					if(pets.Length>0)
					{
						pets+=",";
					}
					pets+=pet.ToInt().ToString();
				}
			}
			CloudLoginManager.Instance.CurrentUser.PetInChallenge = pets;
		}));
		// Download: an empty cloud HeadUrl gets a random built-in head. An http URL triggers a
		// texture download only when no head image is cached yet. A plain number is parsed and
		// written to DB as LocalHead.
		AddCustomerSyncMethod("HeadUrl", new Action(() => {
			string headUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl;
			if(string.IsNullOrEmpty(headUrl))
			{
				System.Random rd = new System.Random();
				// Next(1,7) excludes its upper bound, so the head index is 1 to 6.
				CloudLoginManager.Instance.CurrentUser.HeadUrl = rd.Next(1,7).ToString();
				LocalUser.Current.LocalHead = CloudLoginManager.Instance.CurrentUser.HeadUrl;
			}
			else
			{
				if(headUrl.Contains("http"))
				{
					if(CloudLoginManager.Instance.MyHeadImg == null)
					{
						CloudLoginManager.Instance.DownLoadHead(headUrl,(Texture2D head)=>{
							CloudLoginManager.Instance.MyHeadImg = head;
						});
					}
				}
				else
				{
					int index = 0;
					if(int.TryParse(headUrl,out index))
					{
						LocalUser.Current.LocalHead = index.ToString();
						DB.SetString("LocalHead",LocalUser.Current.LocalHead);
					}
				}
				// In every non-empty case the in-memory LocalHead ends up as the raw cloud string.
				// The DB entry written above holds the parsed number, so "05" is stored as "5".
				LocalUser.Current.LocalHead = CloudLoginManager.Instance.CurrentUser.HeadUrl;
			}
			// A stored social head URL is passed to SaveHeadImg after either branch.
			if(DB.HasKey("SocialHeadUrl"))
			{
				CloudLoginManager.Instance.SaveHeadImg(DB.GetString("SocialHeadUrl"));
			}
		}), new Action(() => {
			// Upload fills only an empty cloud HeadUrl, and only with a stored value that contains
			// "http".
			string surl = DB.GetString("HeadUrl", string.Empty);
			if((string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.HeadUrl) && surl.Contains ("http")))
			{
				CloudLoginManager.Instance.CurrentUser.HeadUrl = surl;
			}
		}));
		AddCustomerSyncMethod("Archivements", new Action(() => {
			ArchivementManager.Instance.LoadServerData(CloudLoginManager.Instance.CurrentUser.Archivements);
		}), new Action(() => {
			// Achievements are uploaded only when this device has finished at least as many stages
			// as the cloud record, so a device that is behind does not overwrite them.
			if(LocalUser.Current.FinishedStageCount>=CloudLoginManager.Instance.CurrentUser.FinishedStageCount)
			{
				CloudLoginManager.Instance.CurrentUser.Archivements = ArchivementManager.Instance.GetArchivementStr ();
			}
		}));
		// Both directions take the max of the local value and the cloud's public Sentiment.
		// Download also persists the result to DB.
		AddCustomerSyncMethod("Sentiment", new Action(() => {
			LocalUser.Current.Sentiment = Math.Max(LocalUser.Current.Sentiment, CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment);
			DB.SetInt("Sentiment",LocalUser.Current.Sentiment);
		}), new Action(() => {
			CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment = Math.Max(LocalUser.Current.Sentiment, CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment);
		}));
		// Stars are recomputed locally in both directions. Only upload copies the total into the
		// cloud user.
		AddCustomerSyncMethod("TotalStar", new Action(() => {
			LocalUser.Current.SumStars();
		}), new Action(() => {
			LocalUser.Current.SumStars();
			CloudLoginManager.Instance.CurrentUser.TotalStar = LocalUser.Current.TotalStar;
		}));
	}

	/// <summary>
	/// On rollback, the pending DB changes are cleared and both stage pointers are reset to the
	/// finished count. Items and coins are reloaded. PetManager and ArchivementManager have their
	/// static references nulled and new instances constructed. The map area changes only when the
	/// current flow is none of the three game modes.
	/// </summary>
	void Instance_OnRollbackDataFromServer ()
	{
		DB.ClearCoreResourceChange ();

		LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;
		LocalUser.Current.CurStageNum = LocalUser.Current.FinishedStageCount;
		GameUserItemManager.Instance.ReloadItemData ();
		PaymentManager.GetInstance ().ReloadCoins ();
		PetManager.Singleton = null;
		new PetManager ();
		ArchivementManager.Instance = null;
		new ArchivementManager ();
		if (MapController.Instance != null) {
			int mapIndex = MapController.Instance.GetMapAreaIndex (LocalUser.Current.StageAvailableCount);
			if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal &&
			    GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge &&
			    GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle) {
				MapController.Instance.ChangeMapArea (mapIndex, true);
			}
		}
	}

	/// <summary>
	/// Runs after cloud data reaches the client. It realigns stage pointers and missions. When new
	/// progress arrived, it ends the tutorial and queues a notice window. It then refreshes visible
	/// windows, runs the first-login-of-the-day resets and loads timers, flags and coins.
	/// </summary>
	void Instance_OnDownloadDataToClient ()
	{
		LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;
		// On the map screen, the current stage is the finished count, or the available count when
		// nothing is finished yet.
		if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Map)
		{
			if (LocalUser.Current.FinishedStageCount > 0)
			{
				GlobalVars.CurStageNum =LocalUser.Current.FinishedStageCount;
			}
			else
			{
				GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
			}
		}
		// More than one available stage marks all starter steps as finished.
		if (LocalUser.Current.StageAvailableCount > 1)
		{
			GlobalVars.FinishAllStarterStep();
		}
		MissionManager.Instance.ChangeMission (LocalUser.Current.CurMission);
		// Position passed to MapPopManager for the queued window. Only one window is queued here,
		// so it is 0.
		int i = 0;

		if (CloudLoginManager.Instance.GetNewProgress)
		{
			DB.SetInt ("JumpGiftGuide", 1);
			DB.SetInt ("GetGiftGuidReward", 0);
			if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal &&
				GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge &&
				GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle && FtueManager.Instance != null) {
				if(UIWindowManager.Singleton.IsVisible<UIFTUENew>())
				{
					FtueManager.Instance.FinishedFtue();
					UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().EndFTUE();
				}
				FtueManager.Instance.SetFtueFinishedStage(FtueType.Game,LocalUser.Current.FinishedStageCount);
				FtueManager.Instance.SetFtueFinishedStage(FtueType.Map,LocalUser.Current.FinishedStageCount);
				FtueManager.Instance.ClearFtue();
			}
			UIWindow uiWindow = UIWindowManager.Singleton.CreateWindow("UIDownloadProgress", UIWindowManager.Anchor.Center, false, true);
			UILabel label = uiWindow.GetChildComponent<UILabel>("MessageLabel");
			label.text = CloudLoginManager.Instance.GetNewProgressMsg;
			uiWindow.AddChildComponentMouseClick("OKBtn", () =>{
				if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal &&
					GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge &&
					GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle) 
				{
					int availableStage = 0;
					// Targets the stage after the last finished one, unless the head stops at a
					// blocker or every stage is already available. For example, with 100 stages
					// and 100 finished, 101 is clamped back to 100 and the finished count set to
					// 100.
					if(!MapController.Instance.IsHeadStopInBlocker() && LocalUser.Current.StageAvailableCount != CapsConfig.TotalStageCount)
					{
						availableStage = LocalUser.Current.FinishedStageCount+1;
					}
					else
					{
						availableStage = LocalUser.Current.StageAvailableCount;
					}
					if(availableStage > CapsConfig.TotalStageCount)
					{
						availableStage = CapsConfig.TotalStageCount;
						LocalUser.Current.FinishedStageCount = availableStage;
					}
					int mapindex = MapController.Instance.GetMapAreaIndex(availableStage);
					// The loading screen wraps the area change only when the target area differs
					// from LocalMapIndex. Both branches apply the same head-advance rule.
					if(mapindex != CloudLoginManager.Instance.LocalMapIndex)
					{
						UILoading.ShowLoading(()=>{
							// The head moves to the next stage only when finished equals available
							// and the config holds more stages than
							// GlobalVars.LocalTotalStageCount.
							if(LocalUser.Current.FinishedStageCount == LocalUser.Current.StageAvailableCount
								&& CapsConfig.TotalStageCount > GlobalVars.LocalTotalStageCount)
							{
								LocalUser.Current.StageAvailableCount = availableStage;
								LocalUser.Current.NeedMoveHeadToNextStage = 1;
								DB.SetInt("NeedMoveHeadToNextStage",1);
							}
							MapController.Instance.ChangeMapArea(mapindex, true);
							UILoading.HideLoading();
						},5,null);
					}
					else
					{
						if(LocalUser.Current.FinishedStageCount == LocalUser.Current.StageAvailableCount
							&& CapsConfig.TotalStageCount > GlobalVars.LocalTotalStageCount)
						{
							LocalUser.Current.StageAvailableCount = availableStage;
							LocalUser.Current.NeedMoveHeadToNextStage = 1;
							DB.SetInt("NeedMoveHeadToNextStage",1);
						}
						MapController.Instance.ChangeMapArea(mapindex, true);
					}

				}
				LoginState.Instance.ClosePopUpWindow(true, false);
			});
			MapPopManager.SetPopWindowInMap(uiWindow, i);
			i++;
			ActivityManager.Singleton.GetNewProgress ();
		}

		if(UIWindowManager.Singleton.IsVisible<UIStageInfo>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().RefreshFriendsRank();
		}
		
		if(UIWindowManager.Singleton.IsVisible<UIRetry>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIRetry>().RefreshFriendsRank();
		}

		if(UIWindowManager.Singleton.IsVisible<UIBlocker>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIBlocker>().RefreshBlocker();
		}

		if(UIWindowManager.Singleton.IsVisible<UIFriendsRequest>())
		{
		UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().RefreshFriends();
		}
		// The challenge opens once the cloud available stage reaches the configured opening stage.
		// The flag is persisted to DB.
		if (GameEnviroment.Instance.UseChallenge && CloudLoginManager.Instance.CurrentUser.AvailabeStage >= CapsConfig.Instance.OpenChallengeStageNum)
		{
				ChallengeManager.HasOpenChallenge = 1;
				DB.SetInt ("HasOpenChallenge", 1);
		}

		// A positive BanClient entry shows a blocking message whose confirm action quits the
		// application.
		if (DB.GetInt ("BanClient") > 0) {
			UIMessageBox.Show ("版本已经过期!", true, () => {
				Application.Quit ();
			}, "通知");
		}
        ArchivementManager.Instance.RefreshArchivement();
        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.FriendsCount );
        NotificationManager.Singleton.PopNotification();
		if(GiftBagManager.Instance.Active)
		{
			GiftBagManager.Instance.Init();
		}
		// Players with no purchases get the daily reward, or the lucky draw if no daily reward
		// popped. Paying players get the login gift bag instead.
		if(PaymentManager.PurchaseCount == 0)
		{
			if(!MapPopManager.PopDailyReward())
			{
				MapPopManager.PopLuckyDraw();
			}
		}
		else
		{
			MapPopManager.PopGiftBag(GiftBagManager.PopPos.Login, true);
		}
		//重置当天好感数据
		if (LocalUser.Current.LoginToServerCountToday == 0)
		{
			// First server login of the day: heart counters are zeroed, Sentiment is copied from
			// public data, three sentiment chances are restored, and the result is uploaded at the
			// end of this block.
			CloudLoginManager.Instance.CurrentUser.FriendHeart = 0;
			CloudLoginManager.Instance.CurrentUser.SendFriendHeart = 0;
			CloudLoginManager.Instance.CurrentUser.Sentiment = CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment;
			CloudStore.Instance.SyncFriendsDatas();
			DB.SetString("HasSetSentiment",string.Empty);
			LocalUser.Current.SentimentChance = 3;
			DB.SetInt("SentimentChance", LocalUser.Current.SentimentChance);
			if (ChallengeManager.HasOpenChallenge == 1)
			{
				ChallengeManager.RefreshChallengeChance();
				MapPopManager.PopStartChallenge();
				DB.DeleteKey("SendInvites");
				DB.DeleteKey("HasInvites");
				if (GameEnviroment.Instance.EnableGA && CloudLoginManager.Instance.CurrentUser.ChallengeDay != null && !string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.ChallengeDay))
				{
					// ChallengeDay is stored with underscores, which become hyphens before
					// Convert.ToDateTime parses it.
					DateTime loginOutDay = Convert.ToDateTime(CloudLoginManager.Instance.CurrentUser.ChallengeDay.Replace("_","-"));
					if ((DateTime.Now - loginOutDay).Days > 3)
					{
					}
				}
			}
			// A player who has not subscribed gets the offer. A valid subscription is rewarded.
			// Otherwise the subscription is cancelled.
			if (!SubscribeManager.Instance.HadSubscribe)
			{
				SubscribeManager.Instance.PushSubscribeOnLogin();
			}
			else if (SubscribeManager.Instance.SubscribeValidity())
			{
				SubscribeManager.Instance.SendSubscribeReward();
			}
			else
			{
				SubscribeManager.Instance.CancelSubscribe();
			}
			FestivalManager.Instance.LoginPush();
			CollectionManager.Instance.LoginPush();
            // The upload comes after the daily resets so the cloud record receives them.
            CloudLoginManager.Instance.UploadUserData();
		}
		else if(LocalUser.Current.LoginToServerCountToday>1)
		{
			// Runs only when the count is above 1, so a count of exactly 1 runs neither branch.
			MapPopManager.PopStartChallenge();
			FestivalManager.Instance.LoginPush();
		}
        MapPopManager.PopNewNotice();
		TimeStageManager.Instance.StartTimeStage();
		CloudLoginManager.Instance.RefreshFriendsNomination();
		if(SocialLoginManager.Instance.HasLogined())
		{
			CloudLoginManager.Instance.CurrentUser.DisplayName = SocialLoginManager.Instance.MyInfo.NickName;
			LocalUser.Current.DisplayName = SocialLoginManager.Instance.MyInfo.NickName;
		}
		// A positive RemoveAD cloud entry turns off ads. A zero entry leaves the current setting
		// as it is.
		if (CloudLoginManager.Instance.CurrentUser.Get<int> ("RemoveAD") > 0) {
			GlobalVars.Ads.HasBuyRemoveAds = true;
		}
		CountDownManager.Instance.Load ();
		ServerFlag.Instance.Dump ();
		PaymentManager.GetInstance ().LoadCoins ();
	}

	/// <summary>
	/// Before each upload, the local friend-count statistic is refreshed from the cloud friend
	/// list.
	/// </summary>
	void Instance_OnUploadDataToServer ()
	{
		LocalUser.Current.GameStatistics.FriendCount = CloudLoginManager.Instance.CurrentUser.Friends.Count;
	}
}
