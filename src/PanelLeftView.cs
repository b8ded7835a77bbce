/*
 * Holds the widgets that PanelLeftMediator reads and wires up.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelLeftView : MonoBehaviour
{
    public Toggle[] toggles;
    public ObjUser objUser;
    public Button btnSetting;
    public GameObject mask;
    public Text text_staging;
}
