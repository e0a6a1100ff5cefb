/*
 * Holds server-sent flags as string pairs persisted in DB under "ServerExtend" as
 * "key,value|key,value"; the static constructor loads them on first use and LoadServerFlag
 * replaces and reparses them. For example "ads,1|stage,5" makes GetIntFlag("stage") return 5.
 */
using System;
using System.Collections.Generic;

public class ServerFlag
{
	public static ServerFlag Instance;
	
	private Dictionary<string, string> m_serverExtend = new Dictionary<string, string>();

	static ServerFlag()
	{
		ServerFlag.Instance = new ServerFlag();

		ServerFlag.Instance.LoadServerExtend();
	}
	
	private void LoadServerExtend()
	{
		this.m_serverExtend.Clear();
		string savedExtend = DB.GetString("ServerExtend");
		if (!string.IsNullOrEmpty(savedExtend))
		{
			string[] entries = savedExtend.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

			foreach (var entry in entries)
			{
				// An entry without a comma or with a repeated key throws and is skipped, so the
				// first occurrence of a key wins.
				try
				{
					var pair = entry.Split(',');
					this.m_serverExtend.Add(pair[0], pair[1]);
				}
				catch { }
			}
		}
	}

	public void LoadServerFlag(string serverdata)
	{
		DB.SetString("ServerExtend", serverdata);
		this.LoadServerExtend();
	}

	public int GetIntFlag(string key)
	{
		if (this.m_serverExtend.ContainsKey(key))
		{
			// A non-numeric value throws FormatException here; absent keys return 0.
			return Convert.ToInt32(this.m_serverExtend[key]);
		}
		
		return 0;
	}

	public int GetIntFlag(string key, int defaultValue)
	{
		if (this.m_serverExtend.ContainsKey(key))
		{
			return Convert.ToInt32(this.m_serverExtend[key]);
		}
		
		return defaultValue;
	}

	public bool ContainsKey(string key)
	{
		return this.m_serverExtend.ContainsKey(key);
	}

	public string GetStringFlag(string key)
	{
		if (this.m_serverExtend.ContainsKey(key))
		{
			return this.m_serverExtend[key];
		}
		else
		{
			return string.Empty;
		}
	}
	
	public void Dump()
	{
		
	}
}
