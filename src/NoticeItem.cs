/*
 * Holds the settings of one notice as plain auto-properties with no validation or logic, leaving
 * the date window, version bounds, read flag and other values to be set and interpreted by other
 * code.
 */
using UnityEngine;
using System;

public class NoticeItem {

    public NoticeItem()
    {
    
    }

    public DateTime StartDate
    {
        get;
        set;
    }
    public DateTime EndDate
    {
        get;
        set;
    }
    public string Name
    {
        get;
        set;
    }
    public int LowVersion
    {
        get;
        set;
    }
	public string ChannelName
	{
		get;
		set;
	}
    public int HighVersion
    {
        get;
        set;
    }
    public string DialogType
    {
        get;
        set;
    }
    public string DialogContent
    {
        get;
        set;
    }
    public int LevelLimit
    {
        get;
        set;
    }
    public string OKType
    {
        get;
        set;
    }


    public string OKContent
    {
        get;
        set;
    }

    public int IsDebug
    {
        get;
        set;
    }

    public bool IsRead
    {
        get;
        set;
    }
    public int Frequency
    {
        get;
        set;
    }
}
