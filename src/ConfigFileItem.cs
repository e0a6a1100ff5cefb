/// <summary>
/// Config file item -- To contain the content of one config file 
/// </summary>

using System;

/// <summary>
/// Holds no logic. The four auto-properties keep their defaults (zero, null, null and
/// DateTime.MinValue) until a caller assigns them, and nothing here keeps Content consistent with
/// FileName or ConfigVersion.
/// </summary>
public class ConfigFileItem
{
    #region Properties -- Set & Get

    /// <summary>
    /// Gets or sets the config version of this item.
    /// </summary>
    /// <value>The config version.</value>
    public int ConfigVersion
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the name of the file.
    /// </summary>
    /// <value>The name of the file.</value>
    public string FileName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the file content.
    /// </summary>
    /// <value>The content.</value>
    public string Content
    {
        get;
        set;
    }
    /// <summary>
    /// Gets or sets the create time of the file item.
    /// </summary>
    /// <value>Create Time.</value>
    public DateTime CreateTime
    {
        // DateTime is a value type, so an unassigned CreateTime reads as DateTime.MinValue rather
        // than null.
        get;
        set;
    }

    #endregion
}
