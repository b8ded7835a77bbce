/*
 * Drives a humanoid avatar's blend shapes, neck, chest, eyes and arms from AIHandler's tracking
 * values. InitBody runs lazily on first use. It maps humanoid bone names to transforms, and when
 * no table is configured io_initRuntimeInfo builds one entry per blend shape. LateUpdate converts
 * expression values into clamped weights and angles each frame. PlayExpBlendShape shows one chosen
 * shape instead, and LateUpdate overwrites it on the next frame unless isMapping is true.
 */
using System;
using System.Collections.Generic;
using AppMain;
using LibMMD.Model;
using UnityEngine;
using VRM;

/// <summary>
/// 通过预置pmx分析得到的信息，然后解析pmx的mesh进行控制的默认mapping
/// </summary>
public class DefaultRoleDrive : MonoBehaviour
{
	private Dictionary<string,Transform> human2skeleton = new Dictionary<string,Transform > ();	//vrm
	
	private Avatar av;
	Transform [] trans;
	SkinnedMeshRenderer [] skins;
	/// <summary>
	/// World-space height of the head bone, sampled when InitBody ran.
	/// </summary>
	private float tall;
	
	public RuntimeConfig runtimeConfigInfo;

	/// <summary>
	/// Builds a default table only when none is configured. Each blend shape of each skinned mesh
	/// gets one entry, with gain 1, bias 0 and range 0–1. skins must already be filled.
	/// </summary>
	public void io_initRuntimeInfo()
	{
		if (runtimeConfigInfo == null || runtimeConfigInfo.bsInfo == null || runtimeConfigInfo.bsInfo.Count==0)
		{
			runtimeConfigInfo=new RuntimeConfig();
			runtimeConfigInfo.bsInfo=new List<BsQudongElement>()
;			for (int js = 0; js < skins.Length; js++)
			{
				var tmpsp = skins[js];
				if (tmpsp && tmpsp.sharedMesh && tmpsp.sharedMesh.blendShapeCount>0)
				{
					for (int bsidx=0;bsidx<tmpsp.sharedMesh.blendShapeCount;bsidx++)
					{
						BsQudongElement bsQudongElement=new BsQudongElement();
						bsQudongElement.idx_mesh = js;
						bsQudongElement.idx_bs_in_mesh = bsidx;

						bsQudongElement.mesh_name = tmpsp.name;

						bsQudongElement.bs_name =tmpsp.sharedMesh.GetBlendShapeName(bsidx);
						 
						// Default source index; LateUpdate's range check gives it weight 0
						// whenever the expression array has 52 or fewer entries.
						bsQudongElement.idx_bs_use = 52;
						bsQudongElement.bias = 0;
						bsQudongElement.gain = 1;
						bsQudongElement.min_v = 0;
						bsQudongElement.max_v = 1;

						try
						{
							// Parses the digits between the first "A" and the next "_" as a
							// one-based index. "A12_x" gives 11, and "A0_x" gives -1, which
							// LateUpdate skips. With no later "_", or with non-digits such as
							// "AB_x" (the exception is logged), 52 stays.
							if (bsQudongElement.bs_name.Contains("A"))
							{
								var i1 = bsQudongElement.bs_name.IndexOf("A", 0);
								var i3=bsQudongElement.bs_name.IndexOf("_", i1);
								if (i3 > 0)
								{
									int i2 = int.Parse(bsQudongElement.bs_name.Substring(i1+1,i3-i1-1))-1;
									if (i2<52)
									{
										bsQudongElement.idx_bs_use = i2;
									}
								}
							}
						}catch(Exception ex){
							Debug.Log(ex);
						}

						runtimeConfigInfo.bsInfo.Add(bsQudongElement);
					}
				}
			}
		
		}
	}

	/// <summary>
	/// Links each humanoid bone to the first child transform whose name equals its bone name. It
	/// runs once, because callers check av and this method sets it first.
	/// </summary>
	public void InitBody()
	{
		av = GetComponent<Animator>().avatar;
		trans = GetComponentsInChildren<Transform>();
		HumanBone[] hb = av.humanDescription.human;

		skins = GetComponentsInChildren<SkinnedMeshRenderer>();

		io_initRuntimeInfo();

		foreach(HumanBone h in hb){
			foreach(Transform t in trans){
				if(t.name==h.boneName){
					human2skeleton.Add(h.humanName,t);
					if(h.humanName=="Head"){
						tall = t.position.y;
					}
					break;
				}
			}
		}
	}
	void Start()
	{
	}

	public bool isMapping = false;
	/// <summary>
	/// LateUpdate runs after animation, so these writes override the animated pose for this frame.
	/// </summary>
	void LateUpdate()
	{
		if (isMapping)
		{
			return;
		}

		if (av == null)
		{
			InitBody();
		}

		// Expressions come from the slot chosen by ai_face_type, while the head angles below
		// always come from slot 0.
		AIHandler.KsFaceInfo faceInfo=AIHandler.cur_info[runtimeConfigInfo.ai_face_type];

		float [] extend_exps = AIHandler.cur_info[0].extend_exps;

		float bodyRatio = 0.5f;
		float chestRatio = 0.7f;


		Transform neckTrans;
		if(human2skeleton.TryGetValue("Neck",out neckTrans)){
			// extend_exps holds radians, and ×180/π gives degrees, which bodyRatio then halves.
			// Example: extend_exps[0] = 0.2 gives a yaw of about -11.46° × 0.5 ≈ -5.73°.
			neckTrans.localEulerAngles = new Vector3(-extend_exps[1] * 180f/Mathf.PI,-extend_exps[0] * 180f/Mathf.PI, extend_exps[2] * 180f/Mathf.PI) * bodyRatio;
		}
		

		Transform chestTrans;
		if(human2skeleton.TryGetValue("Chest",out chestTrans)){
			// The chest uses the same angles scaled by 0.6 × 0.7 = 0.42 for pitch and yaw, and by
			// 0.2 × 0.7 = 0.14 for roll.
			chestTrans.localEulerAngles = new Vector3(-extend_exps[1]*180f/Mathf.PI*0.6f,-extend_exps[0] * 180f/Mathf.PI*0.6f, extend_exps[2] * 180f/Mathf.PI *0.2f) * chestRatio ;
		}
		
		
		float [] vals_calc = new float[runtimeConfigInfo.bsInfo.Count];

		for (int calci = 0; calci < runtimeConfigInfo.bsInfo.Count ; calci++)
		{
			if (runtimeConfigInfo.bsInfo[calci].idx_bs_use>=0 && runtimeConfigInfo.bsInfo[calci].idx_bs_use< faceInfo.expressions.Length)
			{
				// Weight = clamp((expression + bias) × gain, min_v, max_v), and entries whose
				// source index is out of range get 0. Example: expression 0.6, bias 0.1, gain 2
				// gives 1.4, which is clamped to 1.
				float tmpvn=(faceInfo.expressions[runtimeConfigInfo.bsInfo[calci].idx_bs_use]+runtimeConfigInfo.bsInfo[calci].bias)*runtimeConfigInfo.bsInfo[calci].gain;

				if (tmpvn<runtimeConfigInfo.bsInfo[calci].min_v)
				{
					tmpvn=runtimeConfigInfo.bsInfo[calci].min_v;
				}
				if (tmpvn> runtimeConfigInfo.bsInfo[calci].max_v)
				{
					tmpvn= runtimeConfigInfo.bsInfo[calci].max_v;
				}
				
				vals_calc[calci] = tmpvn;
			}else{
				vals_calc[calci] = 0;
			}
		}
		for (int doi = 0; doi < runtimeConfigInfo.bsInfo.Count; doi++)
		{
			// The 0–1 value is scaled by 100, so 0.6 becomes weight 60.
			skins[runtimeConfigInfo.bsInfo[doi].idx_mesh].SetBlendShapeWeight(runtimeConfigInfo.bsInfo[doi].idx_bs_in_mesh, 100f * vals_calc[doi]);
		}

		// 计算眨眼
		float eyesMinAngle = 0f;
		float eyesMaxAngle = 20f;
		
		// Pitch is (e10 + e11 − e16 − e17) × 0.5 × 20, so e10 = e11 = 1 with the others 0 gives
		// 20°. Yaw uses e15 + e12 − e14 − e13 the same way, and both eyes share the vector.
		float LeftEyeRotX = (faceInfo.expressions[10] + faceInfo.expressions[11] - (faceInfo.expressions[16] + faceInfo.expressions[17])) * 0.5f * (eyesMaxAngle - eyesMinAngle);
		float EyeRotY = (faceInfo.expressions[15] + faceInfo.expressions[12] - (faceInfo.expressions[14] + faceInfo.expressions[13])) * 0.5f * (eyesMaxAngle - eyesMinAngle);

		Vector3 eyeRotVec = new Vector3(LeftEyeRotX, EyeRotY, 0);

		Transform leftEye;
		if(human2skeleton.TryGetValue("LeftEye",out leftEye)){
			// Set, not added, so the eyes hold the tracked angle even when nothing resets the bone
			// each frame.
			leftEye.localEulerAngles = eyeRotVec;
		}
		Transform rightEye;
		if(human2skeleton.TryGetValue("RightEye",out rightEye)){
			rightEye.localEulerAngles = eyeRotVec;
		}
		
		// Hands reset to identity. Shoulders, upper arms and lower arms take bodyInfo.rot entries
		// 13, 16 and 18 on the right and 14, 17 and 19 on the left. Unmapped bones are skipped.
		if (AIHandler.body)
		{
			// 计算肢体
			AIHandler.KsBodyInfo bodyInfo=AIHandler.cur_body_info[0];
			
			Transform rightHand;
			if(human2skeleton.TryGetValue("RightHand",out rightHand)){
				rightHand.localRotation = Quaternion.identity;
			}
			Transform rightShoulderTrans;
			if(human2skeleton.TryGetValue("RightShoulder",out rightShoulderTrans)){
				rightShoulderTrans.localRotation = bodyInfo.rot[13];
			}
			
			Transform rightUpperArmTrans;
			if(human2skeleton.TryGetValue("RightUpperArm",out rightUpperArmTrans)){
				rightUpperArmTrans.localRotation = bodyInfo.rot[16];
			}
			
			Transform rightLowerArmTrans;
			if(human2skeleton.TryGetValue("RightLowerArm",out rightLowerArmTrans)){
				rightLowerArmTrans.localRotation = bodyInfo.rot[18];
			}
			
			Transform leftHandTrans;
			if(human2skeleton.TryGetValue("LeftHand",out leftHandTrans)){
				leftHandTrans.localRotation = Quaternion.identity;
			}
			
			Transform leftShoulderTrans;
			if(human2skeleton.TryGetValue("LeftShoulder",out leftShoulderTrans)){
				leftShoulderTrans.localRotation = bodyInfo.rot[14];
			}
			
			Transform leftUpperArmTrans;
			if(human2skeleton.TryGetValue("LeftUpperArm",out leftUpperArmTrans)){
				leftUpperArmTrans.localRotation = bodyInfo.rot[17];
			}
			
			Transform leftLowerArmTrans;
			if(human2skeleton.TryGetValue("LeftLowerArm",out leftLowerArmTrans)){
				leftLowerArmTrans.localRotation = bodyInfo.rot[19];
			}
		}
		
	}

	/** 菜单控制表情 */
	public void PlayExpBlendShape(int index){
		if (av == null)
		{
			InitBody();
		}

		// index addresses bsInfo and must be in range. That entry gets max_v and every other entry
		// gets 0, so exactly one blend shape shows.
		var vals_calc = new float[runtimeConfigInfo.bsInfo.Count];
		vals_calc[index] = runtimeConfigInfo.bsInfo[index].max_v;
		for (int doi = 0; doi < runtimeConfigInfo.bsInfo.Count; doi++)
		{
			skins[runtimeConfigInfo.bsInfo[doi].idx_mesh].SetBlendShapeWeight(runtimeConfigInfo.bsInfo[doi].idx_bs_in_mesh,
				100f * vals_calc[doi]);
		}
		// The eyes are zeroed first so the Rotate calls below give absolute angles instead of
		// adding to the previous pose.
		Transform leftEye;
	
		if(human2skeleton.TryGetValue("LeftEye",out leftEye)){
			leftEye.localEulerAngles = Vector3.zero;
		}
		Transform rightEye;
		if(human2skeleton.TryGetValue("RightEye",out rightEye)){
			rightEye.localEulerAngles = Vector3.zero;
		}
		
		// 进行常见表情互斥计算
		switch (index){
			// Only bsInfo indices 10–17 turn an eye. Each case rotates one eye by 20° about X or
			// Y, and any other index leaves both eyes at zero.
			case 10: //左目閉じ
				LeftEyeRotate("LeftEye",new Vector3(20,0,0));
				break;
			case 11: //右目閉じ
				LeftEyeRotate("RightEye",new Vector3(20,0,0));
				break;
			case 12: //左目下
				LeftEyeRotate("LeftEye",new Vector3(0,20,0));
				break;
			case 13: //右目ｲﾝ
				LeftEyeRotate("RightEye",new Vector3(0,-20,0));
				break;
			case 14: //左目ｲﾝ
				LeftEyeRotate("LeftEye",new Vector3(0,-20,0));
				break;
			case 15: //右目下
				LeftEyeRotate("RightEye",new Vector3(0,20,0));
				break;
			case 16: //左目上
				LeftEyeRotate("LeftEye",new Vector3(-20,0,0));
				break;
			case 17: //右目上
				LeftEyeRotate("RightEye",new Vector3(-20,0,0));
				break;
		}
	}
	
	/// <summary>
	/// Rotates in the eye's local space; a name that is not mapped does nothing.
	/// </summary>
	private void LeftEyeRotate(string eye,Vector3 vector){
		Transform leftEye;
		if(human2skeleton.TryGetValue(eye,out leftEye)){
			leftEye.Rotate(vector);
		}
	}

	public float GetRoleHeight()
	{
		if (av == null)
		{
			InitBody();
		}
		return tall;
	}
}
