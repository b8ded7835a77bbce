using UnityEngine;

namespace AppMain
{
    /// <summary>
    /// The View's camera: the scene's own view is the home view (orthographic for 2D roles); a role that
    /// comes back gets the view saved for it (RoleManager.GetCurRolePlayerTrans), other roles the home view.
    /// </summary>
    public class ViewInteractive : MonoBehaviour
    {
        static ViewInteractive instance;

        public bool is2D { get; set; }
        public bool locked { get; private set; }
        Vector3 homePos;
        Quaternion homeRot = Quaternion.identity;
        float homeSize = 5;

        public static ViewInteractive GetInstance()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ViewInteractive>() ?? new GameObject("ViewInteractive").AddComponent<ViewInteractive>();
            }
            return instance;
        }

        void Awake()
        {
            instance = this;
            Camera cam = Camera.main;
            if (cam != null)
            {
                (homePos, homeRot, homeSize) = (cam.transform.position, cam.transform.rotation, cam.orthographicSize);
            }
            RoleManager.OnRoleTypeChanged += OnRoleChanged;
        }

        void OnDestroy()
        {
            RoleManager.OnRoleTypeChanged -= OnRoleChanged;
        }

        void OnRoleChanged(RoleType type)
        {
            if (type == RoleType.Null)
                return;
            is2D = type == RoleType.Live2D || type == RoleType.Custom;
            Camera cam = Camera.main;
            if (cam != null && RoleManager.GetCurRolePlayerTrans(out RoleTrans trans))
            {
                cam.orthographic = is2D;
                cam.transform.position = trans.playerPos;
                cam.transform.eulerAngles = trans.playerAng;
                cam.orthographicSize = trans.playerSize;
            }
            else
            {
                ResetView();
            }
        }

        public void ResetView()
        {
            Camera cam = Camera.main;
            if (cam == null)
                return;
            cam.orthographic = is2D;
            cam.transform.position = homePos;
            cam.transform.rotation = homeRot;
            cam.orthographicSize = homeSize;
            Debug.Log("View reset: " + (is2D ? "2D" : "3D") + " at " + homePos);
        }

        // The Menu's view-lock toggle: true = locked.
        public void SetInterabled(bool locked)
        {
            this.locked = locked;
            Debug.Log("View " + (locked ? "locked" : "unlocked"));
        }
    }
}
