// Stand-in for the in-house BI manager component that the app manager requires among its children.
using UnityEngine;

namespace JYCommon
{
    public class BIManager : MonoBehaviour { }
}
