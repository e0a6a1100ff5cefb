/*
 * A lazily created singleton reads the "NetResource" config and mirrors each listed remote file
 * into persistentDataPath as key.type. StartDownload runs through RunAsync, hashing any local copy
 * and downloading files that are missing or have a different MD5. Each Download spin-waits on
 * flags while a coroutine fetches the bytes. LoadNetImage waits for IsDownloading to clear before
 * loading the cached file into a UITexture. UpdateMD5 re-fetches every URL and rewrites the config
 * with fresh hashes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public class NetResourceManager 
{
	private static NetResourceManager instance;

	public static NetResourceManager Singleton
	{
		get
		{
			if (instance == null)
			{
				instance = new NetResourceManager();
			}
			return instance;
		}
		private set
		{
		}
	}
	
	/// <summary>
	/// m_resourceList keeps the keys in file order for the loops; m_urls holds the details for each
	/// key.
	/// </summary>
	private Dictionary<string, NetResource> m_urls = new Dictionary<string, NetResource>();

	private List<string> m_resourceList = new List<string>();
	private string persistentDataPath;
	public bool IsDownloading {get; private set;}
	/// <summary>
	/// isDownloadingFile and downloadingBytes are shared between the waiting Download loop and the
	/// _Download coroutine.
	/// </summary>
	private bool isDownloadingFile;
	private byte[] downloadingBytes;

	private string commentLine;
	
	private NetResourceManager()
	{
		if (ResourceManager.Singleton == null)
		{
		}

		persistentDataPath = Application.persistentDataPath;
		
		LoadConfig();
	}
	
	
	private void LoadConfig()
	{
		m_resourceList.Clear();
		m_urls.Clear ();

		commentLine = null;
		// Row columns are key, type, md5 and url; a repeated key makes Add throw.
		CapsConfig.LoadConfigFile ("NetResource", (string[] values) => {
			NetResource resource = new NetResource();
			resource.type = values[1];
			resource.md5=values[2];
			resource.url = values[3];
			m_urls.Add (values[0], resource);

			m_resourceList.Add(values[0]);
		}, 
		(string comment) => {
			// Only the first comment line is kept; UpdateMD5 writes it back at the top.
			if (string.IsNullOrEmpty(commentLine))
				commentLine = comment;
		});
	}

	public string GetUrl(string key)
	{
		if (m_urls.ContainsKey(key))
			return m_urls[key].url;
		return string.Empty;
	}

	/// <summary>
	/// Example: key "banner" with type "png" gives persistentDataPath + "/banner.png"; an unknown
	/// key gives an empty string.
	/// </summary>
	public string GetLocalPath(string key)
	{
		if (m_urls.ContainsKey(key))
			return persistentDataPath + "/"  + key + "." + m_urls[key].type;
		return string.Empty;
	}

	public string GetLocalUrl(string key)
	{
		if (m_urls.ContainsKey(key))
			return "file:///" + persistentDataPath + "/"  + key + "." + m_urls[key].type;
		return string.Empty;
	}

    private System.Collections.IEnumerator _LoadCacheImageCoroutine;
	/// <summary>
	/// Nothing starts and finishCb never runs when no cached file exists; a new call replaces the
	/// stored coroutine handle.
	/// </summary>
	public void LoadNetImage(UITexture t, string key, Action finishCb)
	{
        string path = GetLocalPath(key);
		if (File.Exists(path)) {
            _LoadCacheImageCoroutine = _LoadCacheImage(t, key, finishCb);
            BaseApplication.BaseSingleton.StartCoroutine(_LoadCacheImageCoroutine);
        }
	}

	public void StopLoadNetImage()
	{
		if (_LoadCacheImageCoroutine != null)
		{
			BaseApplication.BaseSingleton.StopCoroutine(_LoadCacheImageCoroutine);
		}
	}

	private IEnumerator _LoadCacheImage(UITexture t, string key, Action finishCb)
	{
		// Polls each frame until StartDownload finishes.
		while (IsDownloading)
		{
			yield return 0;
		}

		WWW www = new WWW(GetLocalUrl(key));
		yield return www;

        t.mainTexture = www.texture;
        www.Dispose();
        if (finishCb != null)
        {
            finishCb();
        }
        _LoadCacheImageCoroutine = null;
        yield return 0;
    }

    public static void WriteDataIntoFile(string path, byte[] data)
	{
		// CreateNew throws if the file exists, so the old file is deleted first.
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		using (FileStream fs = new FileStream(path, FileMode.CreateNew))
		{
			fs.Write(data, 0, data.Length);
		}
    }
	
	public static byte[] LoadDataFromFile(string path)
	{
		if (!File.Exists(path))
			return null;
		using (FileStream fs = new FileStream(path, FileMode.Open))
		{
			byte[] data = new byte[fs.Length];
			int readByteCount = fs.Read(data, 0, data.Length);
			return data;
		}
	}

	public string GetMD5(byte[] data)
	{
		MD5 md5 = new MD5CryptoServiceProvider();
		byte[] hash = md5.ComputeHash(data);
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			// "x2" produces lowercase hex, 32 characters, the form compared with the md5 column.
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// Blocks the caller, sleeping 50 ms until each WWW is done. It writes key, type, md5 and url
	/// separated by tabs, in dictionary enumeration order.
	/// </summary>
	public void UpdateMD5()
	{
        LoadConfig();

        for(int i=0;i<m_resourceList.Count;i++){
			string key = m_resourceList[i];
			string url = GetUrl(key);

			Debug.LogWarning("正在更新" + url);
			WWW w = new WWW(url);
			while(!w.isDone)
			{
				Thread.Sleep(50);
			}
			string md5 = GetMD5(w.bytes);
			m_urls[key].md5 = md5;
		}
		
		Debug.LogWarning("更新完成");
		
		
		StringBuilder sb = new StringBuilder();
		sb.Append(commentLine);
		sb.Append("\n");
		foreach(var pair in m_urls)
		{
			sb.Append(pair.Key);
			sb.Append("\t\t\t");
			sb.Append(pair.Value.type);
			sb.Append("\t\t");
			sb.Append(pair.Value.md5);
			sb.Append("\t\t");
			sb.Append(pair.Value.url);
			sb.Append("\n");
		}
		
		string path = Application.dataPath + "/Resources/Config/NetResource.txt";
        WriteDataIntoFile(path, System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
    }
	
	public void ClearCache()
	{
		for(int i=0; i<m_resourceList.Count; i++)
		{
			string path = GetLocalPath(m_resourceList[i]);
			if (File.Exists(path)) {
				File.Delete(path);
			}
		}
	}

	/// <summary>
	/// Returns early when DB has "DownloadedConfigVersion" and "DownloadedNetResource" is at least
	/// that value. Example: 3 and 2 runs a download, and success stores 3; with no version key it
	/// always runs and stores 0.
	/// </summary>
	public void StartDownload()
	{
		int configVersion = 0;
		if (DB.HasKey ("DownloadedConfigVersion")) {
			int downloadCfgV=DB.GetInt ("DownloadedConfigVersion");
			configVersion=Math.Max(configVersion,downloadCfgV);
			int finished=DB.GetInt("DownloadedNetResource") ;
			if (finished>=configVersion)//工程始终要下载一次，解决以前做的一些问题
				return;
		}

		bool success = true;
		IsDownloading = true;
		BaseApplication.BaseSingleton.RunAsync(() => {
			for(int i=0; i<m_resourceList.Count; i++)
			{
				string key = m_resourceList[i];
				string localPath = GetLocalPath(key);
				if (File.Exists(localPath))
				{
					byte[] currentData = LoadDataFromFile(localPath);
					string currentMD5 = GetMD5(currentData);
					if (!currentMD5.Equals(m_urls[key].md5))
					{
						// &= keeps success false after any failure, while the remaining files are
						// still tried.
						success &= Download(key);
					}
				}
				else
				{
					success &= Download(key);
				}
			}

		}, () => {
			if (success)
			{
				// The version is recorded only when every file succeeded; IsDownloading is cleared
				// either way.
				DB.SetInt ("DownloadedNetResource",configVersion );
			}
			IsDownloading = false;
		});
	}

	/// <summary>
	/// Starts _Download as a coroutine from the completion callback of an empty RunAsync, then
	/// sleeps in 50 ms steps until the coroutine clears the flag. The file is written only for
	/// non-empty data whose MD5 matches.
	/// </summary>
	private bool Download(string key)
	{
		isDownloadingFile = true;
		downloadingBytes = null;
		BaseApplication.BaseSingleton.RunAsync(() => {

		}, () => {
			BaseApplication.BaseSingleton.StartCoroutine(_Download(key));
		});


		while (isDownloadingFile)
		{
			Thread.Sleep(50);
		}

		if (downloadingBytes == null || downloadingBytes.Length == 0)
			return false;

		string currentMD5 = GetMD5(downloadingBytes);
		if (!currentMD5.Equals(m_urls[key].md5))
		{
			return false;
		}

		string localPath = GetLocalPath(key);
		WriteDataIntoFile(localPath, downloadingBytes);
		return true;
	}

	private IEnumerator _Download(string key)
	{
		WWW www = new WWW(GetUrl(key));
		yield return www;

		// The bytes are set before the flag is cleared because the waiting loop reads them as soon
		// as the flag drops.
		downloadingBytes = www.bytes;
		www.Dispose();
		isDownloadingFile = false;

		yield return 0;
	}

	private class NetResource
	{
		public string type;
		public string md5;
		public string url;
	}

}
