/*
 * Wraps save data as a cloud object for backup. The constructor tags it with the Bank data type,
 * and each property reads and writes a generic slot: Value1 holds the int version, Value2 the data
 * string, and Value3 the FinishedRollBack string.
 */
using UnityEngine;

//负责备份存档
public class CloudBackUpData : CloudObject
{
    public CloudBackUpData() : base()
    {
        this["DataType"] = (int)CloudDataType.Bank;  // 新建的CloudObject对象必做内容
    }

    //这些属性写需要备份的东西，属性必须是数值或者string类型
    public int DataVersion
    {
        get
        {
            return this.Get<int>("Value1");
        }
        set
        {
            this["Value1"] = value;
        }
    }

    public string Data
    {
        get
        {
            return this.Get<string>("Value2");
        }
        set
        {
            this["Value2"] = value;
        }
    }

    public string FinishedRollBack
    {
        get
        {
            return this.Get<string>("Value3");
        }
        set
        {
            this["Value3"] = value;
        }
    }
}
