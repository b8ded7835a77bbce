/*
 * Holds the tab toggles, whose array order the mediator uses as tab indices.
 */
using UnityEngine;
using UnityEngine.UI;


public class PanelExpressionView : MonoBehaviour
{
    public Toggle[] tgs;
}
