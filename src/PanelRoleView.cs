/*
 * Holds the role panel's tab toggles, in the index order PanelRoleMediator uses.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelRoleView : MonoBehaviour
{
    public Toggle[] toggles;
}
