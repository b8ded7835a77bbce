/*
 * Serializable shapes for a PSD submission: request fields, a nested version and env pair, and a
 * reply whose body returns a caseId.
 */
using System;

[Serializable]
public class SendPSD_body
{
    public int succ;
    public string errorMsg;
    public string caseId;
}

[Serializable]
public class SendPSD
{
    public int code;
    public string msg;
    public SendPSD_body data;

    public static SendPSD fromJson(string json)
    {
        // JSON keys with no matching field are ignored.
        return UnityEngine.JsonUtility.FromJson<SendPSD>(json);
    }
}

[Serializable]
public class SendPSD_param
{
    public string psdStr;
    public string uid;
    public string paramStr;
}

[Serializable]
public class ParamStr
{
    public String version;
    public String env;
}
