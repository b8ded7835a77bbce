using System;
using UnityEngine.Networking;
using UnityEngine;

public class testHttp : MonoBehaviour
{
    private String caseid1;
    private String caseid2;
    private String caseid3;

    // Start is called before the first frame update
    void Start()
    {
        // Runs once when the component starts.
        var r1 = HttpHelper.sendPsd("new_01.psd");

        Debug.Log(r1.code);
        Debug.Log(r1.msg);

        // The progress query depends on the case id from the upload response, so it must run after
        // sendPsd returns.
        var r2 = HttpHelper.getProgress(r1.data.caseId);

        Debug.Log(r2.code);
        Debug.Log(r2.msg);

        Debug.Log(r2.data.bodyUrl);



    }

    // Update is called once per frame
    void Update()
    {

    }

}
