using UnityEngine;
using UnityEngine.EventSystems;

namespace AppMain
{
    /// <summary>
    /// The View's camera: the scene's own view is the home view (orthographic for 2D roles); a role that
    /// comes back gets the view saved for it (RoleManager.GetCurRolePlayerTrans), other roles the home view.
    /// A drag with the left button turns the camera around the role (3D) or pans it (2D), the wheel zooms;
    /// nothing moves while the view is locked or the pointer is over the UI.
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

        void Update()
        {
            Camera cam = Camera.main;
            if (locked || cam == null || EventSystem.current.IsPointerOverGameObject())
                return;
            Transform t = cam.transform;
            float dx = Input.GetAxis("Mouse X"), dy = Input.GetAxis("Mouse Y"), wheel = Input.mouseScrollDelta.y;
            if (Input.GetMouseButton(0) && (dx != 0 || dy != 0))
            {
                if (is2D)
                {
                    t.position -= (t.right * dx + t.up * dy) * cam.orthographicSize * 0.02f;
                }
                else
                {
                    Vector3 pivot = RoleManager.roleCurrent != null ? RoleManager.roleCurrent.transform.position : Vector3.zero;
                    t.RotateAround(pivot, Vector3.up, dx * 3);
                    t.RotateAround(pivot, t.right, -dy * 3);
                }
            }
            if (wheel != 0)
            {
                if (is2D)
                    cam.orthographicSize = Mathf.Clamp(cam.orthographicSize - wheel * 0.5f, 0.5f, 20);
                else
                    t.position += t.forward * wheel * 0.2f;
            }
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
