/*
 * Keeps the signed-in user in a static UserSet and saves or loads it as a User.json file in
 * FilePath.DataPath. The file holds indented JSON encoded as Base64 text. Json2Instance must run
 * before other code reads data; Instance2Json writes whatever data currently holds.
 */
using System;
using UnityEngine;
using System.Text;
using System.IO;

namespace Login
{
        public class UserData
        {
            public static UserSet data;

            /// <summary>
            /// Serializes data with JsonUtility, encodes the UTF-8 bytes as Base64 and writes the
            /// text. Any exception is only logged.
            /// </summary>
            public static void Instance2Json()
            {
                try
                {
                    string str = JsonUtility.ToJson(data,true);
                    string strEncoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
                    File.WriteAllText( FilePath.DataPath + "/User.json",strEncoded,Encoding.UTF8);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }

            /// <summary>
            /// A missing file yields an empty UserSet with a null user. A file that is not valid
            /// Base64, or that fails JSON parsing, logs the error and also resets data to an empty
            /// UserSet.
            /// </summary>
            public static void Json2Instance()
            {
                try {
                    string path = FilePath.DataPath + "/User.json";
                    if(!File.Exists(path))
                    {
                        data = new UserSet();
                    }
                    if (File.Exists(path))
                    {
                        byte[] bb =  Convert.FromBase64String(File.ReadAllText(path));
                        data = JsonUtility.FromJson<UserSet>(Encoding.UTF8.GetString(bb));
                    }
                }catch (Exception e ){
                    Debug.LogError(e.ToString());
                    data = new UserSet();
                }   
            }

           
        }

        [Serializable]
        public class UserSet
        {
                public User user;
        }

        [Serializable]
        public class User
        {
                public string account;
                public string id;
                public string name;
                public string token;
                public string avatar;
                public string loginTime;
                public string loginType;               
                /// <summary>
                /// Defaults to true for a new User, but both login panels overwrite it from their
                /// toggle before saving.
                /// </summary>
                public bool auto = true;
        }

}
