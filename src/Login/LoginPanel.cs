/*
 * Chooses the first login screen at startup. It asks Unity to quit when both companion processes
 * are already running. It then loads saved user data and shows the verification-code panel when
 * there is no saved user or auto-login is off; otherwise it shows the start-up panel.
 */
using UnityEngine;
using System.Diagnostics;

namespace Login
{
        public class LoginPanel : MonoBehaviour
        {
                public GameObject objVerCode;        
                public GameObject objStartUp;

                void Awake(){

                        // Quitting needs both processes to be present; a single running process
                        // does not trigger it.
                        if(CheckProcess("FentaRoVirtualView") && CheckProcess("FentaRoVirtualMenu")) {
                                Application.Quit();
                        }

			// Must run before the user check below, which reads UserData.data. On a missing file
			// or a read error, it sets a new UserSet whose user is null.
			UserData.Json2Instance();
                        if( UserData.data.user == null || UserData.data.user.auto == false )
                        {
				objVerCode.SetActive(true);
			} 
                        else 
                        {
				objStartUp.SetActive(true);
			}
                }

                /// <summary>
                /// Counts processes whose name matches exactly; any match returns true.
                /// </summary>
                bool CheckProcess(string processName){
                        return Process.GetProcessesByName(processName).Length != 0;
                }

        }
}
