/*
 * Inspector references to the upload and role-setting panels.
 */
using UnityEngine;

public class PanelCreateView : MonoBehaviour
{
	public PanelCreate1View viewCreate;
	public PanelRoleSettingView viewSetting;
}
