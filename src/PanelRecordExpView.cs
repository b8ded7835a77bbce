/*
 * Empty component that PanelRecordExpMediator looks up on the panel's GameObject.
 */
using UnityEngine;

public class PanelRecordExpView : MonoBehaviour
{
}
