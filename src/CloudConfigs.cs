/*
 * Holds one configuration record. The version and channel fields come from the record's attributes
 * at construction, while the file list comes from a gzip-compressed JSON body that DownLoadBody
 * fetches later.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Ionic.Zlib;
public class CloudConfigs
{
    private CloudObject m_data;

    public CloudConfigs()
    {
        ConfigFiles = new List<ConfigFileItem>();
    }

    public CloudConfigs(CloudObject data)
    {
        m_data = data;
        Refresh();
        ConfigFiles = new List<ConfigFileItem>();
    }

    /// <summary>
    /// JsonIgnore keeps these four out of the body's JSON, so deserializing the body fills only
    /// ConfigFiles.
    /// </summary>
    [JsonIgnore]
    public int ConfigVersion { get; set; }
    [JsonIgnore]
    public int ConfigGameMinVersion { get; set; }
    [JsonIgnore]
    public int ConfigGameMaxVersion { get; set; }
    [JsonIgnore]
    public string ChannelName { get; set; }

    public List<ConfigFileItem> ConfigFiles { get; set; }
    /// <summary>
    /// A field missing from the record keeps its default of 0 or null.
    /// </summary>
    private void Refresh()
    {
        if (m_data.Has("ConfigVersion"))
            ConfigVersion = ((m_data["ConfigVersion"]) + "").ToInt();

        if (m_data.Has("ConfigGameMinVersion"))
            ConfigGameMinVersion = ((m_data["ConfigGameMinVersion"]) + "").ToInt();

        if (m_data.Has("ConfigGameMaxVersion"))
            ConfigGameMaxVersion = ((m_data["ConfigGameMaxVersion"]) + "").ToInt();

        if (m_data.Has("ChannelName"))
            ChannelName = (m_data["ChannelName"]) + "";


    }

    public void DownLoadBody(Action callback)
    {
        m_data.Body.DownLoadText((d, txt, state) =>
        {
            if (state.ResponseSuccess)
            {
                // The callback runs only on success; on failure ConfigFiles stays as it was and no
                // callback fires.
                CloudConfigs init = JsonConvert.DeserializeObject<CloudConfigs>(ZipHelper.GZipDecompressString(txt));
                ConfigFiles = init.ConfigFiles;
                callback();
            }
        });
    }
}
