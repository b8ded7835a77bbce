/*
 * Drives an avatar's neck, chest, blend shapes and arms each frame from AIHandler's tracking
 * values. On first use InitBody maps humanoid bone names to transforms. When no table is
 * configured, io_initRuntimeInfo assigns each blend shape an expression channel by matching fixed
 * substrings in its name. LateUpdate turns those channels into clamped weights. PlayExpBlendShape
 * shows a single chosen shape, which LateUpdate overwrites on the next frame unless isMapping is
 * true.
 */
using System;
using System.Collections.Generic;
using AppMain;
using UnityEngine;

/// <summary>
/// 通过预置pmx分析得到的信息，然后解析pmx的mesh进行控制的默认mapping
/// </summary>
public class DefaultRoleDriveCustomBs : MonoBehaviour
{
	private Dictionary<string,Transform > human2skeleton=new Dictionary<string,Transform>();
	public List<string> map = new List<string>()
	{
		
	};
	
	private Avatar av;
	Transform [] trans;
	SkinnedMeshRenderer [] skins;
	/// <summary>
	/// World height of the head bone at the time InitBody ran.
	/// </summary>
	private float tall;
    public RuntimeConfig runtimeConfigInfo;
	public void io_initRuntimeInfo()
	{
		// Keeps a configured non-empty table. Otherwise it builds one entry per blend shape of
		// every skinned mesh, in mesh then shape order, with gain 1, bias 0 and range 0–1.
		if (runtimeConfigInfo == null || runtimeConfigInfo.bsInfo == null || runtimeConfigInfo.bsInfo.Count==0)
		{
			runtimeConfigInfo=new RuntimeConfig();
			runtimeConfigInfo.bsInfo = new List<BsQudongElement>();
			for (int js = 0; js < skins.Length; js++)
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
						 
						// A name that matches nothing stays at 0, which the shift at the end
						// makes -1, outside the expression array, so it drives nothing. Chain
						// order matters because Contains matches substrings.
						bsQudongElement.idx_bs_use = 0;
						bsQudongElement.bias = 0;
						bsQudongElement.gain = 1;
						bsQudongElement.min_v = 0;
						bsQudongElement.max_v = 1;

						try
						{
							// The five brow checks are independent ifs, so a later one wins when
							// several match. The else-if chain below still runs afterwards and
							// overrides them if it also matches. Contains is ordinal and
							// case-sensitive, so "eyeBlink_L" does not match "EyeBlink_L".
							if (bsQudongElement.bs_name.Contains("BrowsD_L"))
							{
								bsQudongElement.idx_bs_use = 1;
							}

							if (bsQudongElement.bs_name.Contains("BrowsD_R"))
							{
								bsQudongElement.idx_bs_use = 2;
							}
							
							if (bsQudongElement.bs_name.Contains("BrowsU_C"))
							{
								bsQudongElement.idx_bs_use = 3;
							}
							
							
							if (bsQudongElement.bs_name.Contains("BrowsU_L"))
							{
								bsQudongElement.idx_bs_use = 4;
							}

							if (bsQudongElement.bs_name.Contains("BrowsU_R"))
							{
								bsQudongElement.idx_bs_use = 5;
							}
							
							
							if (bsQudongElement.bs_name.Contains("EyeBlink_L"))
							{
								bsQudongElement.idx_bs_use = 9;
							}
							else if (bsQudongElement.bs_name.Contains("EyeBlink_R"))
							{
								bsQudongElement.idx_bs_use = 10;
							}
							else if (bsQudongElement.bs_name.Contains("JawOpen"))
							{
								bsQudongElement.idx_bs_use = 25;
							}
							else if (bsQudongElement.bs_name.Contains("MouthSmile_L"))
							{
								bsQudongElement.idx_bs_use = 44;
							}
							else if (bsQudongElement.bs_name.Contains("MouthSmile_R"))
							{
								bsQudongElement.idx_bs_use = 45;
							}
							else if (bsQudongElement.bs_name.Contains("MouthLeft"))
							{
								bsQudongElement.idx_bs_use = 33;
							}
							else if (bsQudongElement.bs_name.Contains("MouthRight"))
							{
								bsQudongElement.idx_bs_use = 39;
							}
							else if (bsQudongElement.bs_name.Contains("LipsFunnel"))
							{
								bsQudongElement.idx_bs_use = 32;
							}
							else if (bsQudongElement.bs_name.Contains("LipsPucker"))
							{
								bsQudongElement.idx_bs_use = 38;
							}
							else if (bsQudongElement.bs_name.Contains("eyeLookDown_L"))
							{
								bsQudongElement.idx_bs_use = 11;
							}
							else if (bsQudongElement.bs_name.Contains("eyeLookDown_R"))
							{
								bsQudongElement.idx_bs_use = 12;
							}
							else if (bsQudongElement.bs_name.Contains("eyeLookIn_L"))
							{
								bsQudongElement.idx_bs_use = 13;
							}
							else if (bsQudongElement.bs_name.Contains("eyeLookIn_R"))
							{
								bsQudongElement.idx_bs_use = 14;
							}
							else if (bsQudongElement.bs_name.Contains("eyeLookOut_L"))
							{
								bsQudongElement.idx_bs_use = 15;
							}
							else if (bsQudongElement.bs_name.Contains("eyeLookOut_R"))
							{
								bsQudongElement.idx_bs_use = 16;
							}
							else if (bsQudongElement.bs_name.Contains("eyeLookUp_L"))
							{
								bsQudongElement.idx_bs_use = 17;
							}
							else if (bsQudongElement.bs_name.Contains("eyeLookUp_R"))
							{
								bsQudongElement.idx_bs_use = 18;
							}
							else if (bsQudongElement.bs_name.Contains("EyeOpen_L"))
							{
								bsQudongElement.idx_bs_use = 21;
							}
							else if (bsQudongElement.bs_name.Contains("EyeOpen_R"))
							{
								bsQudongElement.idx_bs_use = 22;
							}
							else if (bsQudongElement.bs_name.Contains("MouthDimple_L"))
							{
								bsQudongElement.idx_bs_use = 28;
							}
							else if (bsQudongElement.bs_name.Contains("MouthDimple_R"))
							{
								bsQudongElement.idx_bs_use = 29;
							}
							else if (bsQudongElement.bs_name.Contains("MouthFrown_L"))
							{
								bsQudongElement.idx_bs_use = 30;
							}
							else if (bsQudongElement.bs_name.Contains("MouthFrown_R"))
							{
								bsQudongElement.idx_bs_use = 31;
							}

							
							// Shifts the one-based codes to zero-based indices. "JawOpen" is 25
							// here and reads expression 24 in LateUpdate, and "eyeLookDown_L"
							// becomes 10.
							bsQudongElement.idx_bs_use -=1;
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
	/// Links each humanoid bone to the first child transform with the same name and records the
	/// head's height. skins is gathered before io_initRuntimeInfo because the table build iterates
	/// it. It runs once, since callers check av, which is set first.
	/// </summary>
	public void InitBody(){
		av = GetComponent<Animator>().avatar;
		trans = GetComponentsInChildren<Transform>();
		HumanBone[] hb = av.humanDescription.human;
		
		skins = GetComponentsInChildren<SkinnedMeshRenderer>();
        io_initRuntimeInfo();
		
		foreach(HumanBone h in hb){
			foreach(Transform t in trans){
				if(t.name==h.boneName){
					human2skeleton.Add(h.humanName,t);
					if(h.humanName=="Head") {
						tall = t.position.y;
					}
					break;
				}
			}
		}
	}


	void Start () 
	{

	}
	
	public bool isMapping = false;
	/// <summary>
	/// Runs after animation each frame, so these writes replace the animated pose; isMapping pauses
	/// all of it.
	/// </summary>
	void LateUpdate ()
	{
		if (isMapping)
		{
			return;
		}
		
		if (av == null) {
			InitBody();
		}

		// Expressions come from the ai_face_type slot, but the head angles always come from slot
		// 0.
		AIHandler.KsFaceInfo faceInfo=AIHandler.cur_info[runtimeConfigInfo.ai_face_type];

		float [] extend_exps = AIHandler.cur_info[0].extend_exps;

		// extend_exps holds radians converted with 180/π. The neck takes half of each angle
		// (bodyRatio), and the chest takes 0.42 of pitch and yaw and 0.14 of roll. Example: a yaw
		// of 0.2 rad gives about -5.73° at the neck.
		float bodyRatio = 0.5f;
		float chestRatio = 0.7f;
		// Neck and chest are optional humanoid bones, so an avatar without them skips them.
		if (human2skeleton.TryGetValue("Neck", out var neck)) neck.localEulerAngles = new Vector3(-extend_exps[1] * 180f/Mathf.PI,-extend_exps[0] * 180f/Mathf.PI, extend_exps[2] * 180f/Mathf.PI) * bodyRatio;
		if (human2skeleton.TryGetValue("Chest", out var chest)) chest.localEulerAngles = new Vector3(-extend_exps[1]*180f/Mathf.PI*0.6f,-extend_exps[0] * 180f/Mathf.PI*0.6f, extend_exps[2] * 180f/Mathf.PI *0.2f) * chestRatio ;
		
		
		// All weights are computed first, then applied in a separate pass.
		float [] vals_calc = new float[runtimeConfigInfo.bsInfo.Count];

		for (int calci = 0; calci < runtimeConfigInfo.bsInfo.Count ; calci++)
		{
			if (runtimeConfigInfo.bsInfo[calci].idx_bs_use>=0 && runtimeConfigInfo.bsInfo[calci].idx_bs_use< faceInfo.expressions.Length)
			{
				// clamp((expression + bias) × gain, min_v, max_v); for example 0.3 with bias 0 and
				// gain 2 gives 0.6. Entries with index -1 or past the array end get 0.
				float tmpvn=(faceInfo.expressions[runtimeConfigInfo.bsInfo[calci].idx_bs_use]
				                       +runtimeConfigInfo.bsInfo[calci].bias)*runtimeConfigInfo.bsInfo[calci].gain;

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
			// Scales the 0–1 value to the 0–100 weight scale, so 0.6 becomes 60.
			skins[runtimeConfigInfo.bsInfo[doi].idx_mesh].SetBlendShapeWeight(runtimeConfigInfo.bsInfo[doi].idx_bs_in_mesh, 100f * vals_calc[doi]);
		}
		//计算肢体
		if(AIHandler.body){
			// Hands, upper arms and lower arms are read with the dictionary indexer, so the avatar
			// must map them; only the shoulders use TryGetValue. The right side takes rot 13, 16
			// and 18, and the left side takes 14, 17 and 19.
			AIHandler.KsBodyInfo bodyInfo=AIHandler.cur_body_info[0];
			
			human2skeleton["RightHand"].localRotation = Quaternion.identity;
			if (human2skeleton.TryGetValue("RightShoulder", out var rightShoulder)) rightShoulder.localRotation = bodyInfo.rot[13];

			
			human2skeleton["RightUpperArm"].localRotation = bodyInfo.rot[16];
			
			human2skeleton["RightLowerArm"].localRotation = bodyInfo.rot[18];

			human2skeleton["LeftHand"].localRotation = Quaternion.identity;
			
			if (human2skeleton.TryGetValue("LeftShoulder", out var leftShoulder)) leftShoulder.localRotation = bodyInfo.rot[14];
			
			human2skeleton["LeftUpperArm"].localRotation = bodyInfo.rot[17];
			
			human2skeleton["LeftLowerArm"].localRotation = bodyInfo.rot[19];
		}
	}

	public void PlayExpBlendShape(int index)
	{
		if (av == null)
		{
			InitBody();
		}

		var vals_calc = new float[runtimeConfigInfo.bsInfo.Count];
		// index is a bsInfo position and must be in range. Only that entry gets max_v and all
		// others are zeroed, so one blend shape shows. Eye bones are left untouched here.
		vals_calc[index] = runtimeConfigInfo.bsInfo[index].max_v;
		for (int doi = 0; doi < runtimeConfigInfo.bsInfo.Count; doi++)
		{
			skins[runtimeConfigInfo.bsInfo[doi].idx_mesh].SetBlendShapeWeight(runtimeConfigInfo.bsInfo[doi].idx_bs_in_mesh,
				100f * vals_calc[doi]);
		}
	}

	/// <summary>
	/// Initializes lazily, so it can be called before the first LateUpdate.
	/// </summary>
	public float GetRoleHeight()
	{
		if (av == null)
		{
			InitBody();
		}
		return tall;
	}
}
