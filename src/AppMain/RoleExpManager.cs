using UnityEngine;

namespace AppMain
{
    // Expression mapping in the View. While it is open the role's drive holds still for the previews of its blend
    // shapes, and a copy of built-in role 0 (its blend shapes are the template channels in slot order) stands
    // beside it, showing template expressions set on AIHandler's manual face 0.
    public static class RoleExpManager
    {
        static GameObject template;

        public static void ActiveExpMapping(int index, string roleType)
        {
            ExitExpMapping();
            var cur = RoleManager.GetRoleInfo(out _);
            if (roleType == RoleType.Live2D.ToString())
            {
                if (cur != Live2DRoleData.data.roles[index].id) RoleManager.ActiveLive2D(index);
            }
            else if (cur != VRMRoleData.data.roles[index].id)
                RoleManager.ActiveVRM(index, VRMRoleData.data.roles[index].isMMD);
            SetMapping(true);
            template = Object.Instantiate(AssetsManager.LoadAsset<GameObject>(RoleManager.rolePaths[0, 0], RoleManager.rolePaths[0, 1]));
            template.transform.position = new Vector3(-1, 0, 0);
            AIHandler.ReSetFaceExpression(0);
        }

        public static void ExitExpMapping()
        {
            if (template) Object.Destroy(template);
            template = null;
            SetMapping(false);
            AIHandler.ReSetFaceExpression(0);
        }

        // The template shows channel index alone.
        public static void PlayExpDefault(int index)
        {
            Turn(0, 0, 0);
            AIHandler.ReSetFaceExpression(0);
            AIHandler.SetFaceExpression(0, index, 1);
        }

        // The role shows blend shape bs alone (-1: none).
        public static void PlayExpRole(int bs)
        {
            var role = RoleManager.GetCurRole();
            if (role == null) return;
            role.GetComponentInChildren<vrmDrive>()?.PlayExpBlendShape(bs);
            role.GetComponentInChildren<live2Ddrive>()?.PlayExpBlendShape(bs);
        }

        // The template shows the rising side of the role's combined expression index: its channels at 1 and its
        // head angles at 20 degrees, as a turn of the whole template since AIHandler holds the head still.
        public static void PlayExpExpandDefault(int index)
        {
            var role = RoleManager.GetCurRole();
            var cfg = role ? role.GetComponentInChildren<live2Ddrive>()?.live2DRole?.runtimeConfigInfo : null;
            if (cfg == null || index < 0 || index >= cfg.expExpandList.Count) return;
            AIHandler.ReSetFaceExpression(0);
            var angle = new float[3];
            foreach (var (src, w) in Live2DBSMapperUtility.Terms(cfg.expExpandList[index].name))
                if (w > 0 && src < 100) AIHandler.SetFaceExpression(0, src, 1);
                else if (w > 0 && src < 103) angle[src - 100] = 20;
            Turn(angle[0], angle[1], angle[2]);
        }

        static void Turn(float yaw, float pitch, float roll)
        {
            if (template) template.transform.localEulerAngles = new Vector3(-pitch, -yaw, roll);
        }

        static void SetMapping(bool on)
        {
            var role = RoleManager.GetCurRole();
            if (role == null) return;
            var v = role.GetComponentInChildren<vrmDrive>();
            if (v) v.isMapping = on;
            var l = role.GetComponentInChildren<live2Ddrive>();
            if (l) l.isMapping = on;
        }
    }
}
