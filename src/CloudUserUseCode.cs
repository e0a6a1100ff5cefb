/*
 * Records a redeemed reward code as a cloud record tagged UserUseCode, storing the code in the
 * generic slot Value1 and the redemption time in Value2.
 */
using System;
using BestHTTP;
using Newtonsoft.Json.Linq;

public class CloudUserUseCode:CloudObject
{
    public CloudUserUseCode()
    {
        this["DataType"] = (int)UserDataType.UserUseCode;
    }
    public string RewordCode
    {
        get { return this.Get<string>("Value1"); }
        set { this["Value1"] = value; }
    }
    public DateTime UseDate
    {
        get { return this.Get<DateTime>("Value2"); }
        set { this["Value2"] = value; }
    }
}
