/*
 * Drives an MMD model from AIHandler slot 0. InitMorphMotions, called through Init, picks a few
 * morphs by exact name and ties each to an expression channel. CalculateMorphVertexOffset turns
 * those channels into per-vertex offsets, and GetBonePoseImage rebuilds per-bone rotations for the
 * head, upper body and eyes. Init must run before offsets are computed, since an empty morph map
 * produces all-zero offsets.
 */
using LibMMD.Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 通过预置pmx分析得到的信息，然后解析pmx的bone和morph进行控制的默认mapping
/// </summary>
public class MmdDrive : MonoBehaviour
{
	/// <summary>
	/// Maps a morph index in the model to an expression channel index.
	/// </summary>
	private Dictionary<int,int> morphMotions =  new Dictionary<int,int>();
	
	public void CalculateMorphVertexOffset(MmdModel model, Vector3[] output)
	{
		if (output.Length != model.Vertices.Length)
		{
			throw new System.ArgumentException("model vertex count not equals to output array length");
		}

		// The output is zeroed first because morph offsets are accumulated with +=.
		System.Array.Clear(output, 0, output.Length);

		AIHandler.KsFaceInfo info = AIHandler.cur_info[0]; 

		foreach (var kv in morphMotions)
		{
			// The weight is the channel value clamped to 0–1, so a value of 1.3 drives the morph
			// at 1.
			float weight = Mathf.Max(0, Mathf.Min(info.expressions[kv.Value], 1f)); // expressions里值大于等于0
			UpdateVertexOffsetByMorph(model, kv.Key, weight, output);
		}
	}
	
	/// <summary>
	/// 做一些初始化
	/// </summary>
	/// <param name="model"></param>
	public void Init(MmdModel model)
	{
		InitMorphMotions(model);
	}
	
	/// <summary>
	/// 使骨骼
	/// </summary>
	/// <param name="model"></param>
	public void UpdateBones(MmdModel model)
	{
		float[] extend_exps = AIHandler.cur_info[0].extend_exps; // 欧拉角, 单位为弧度
		var faceInfo = AIHandler.cur_info[0];
        
		float bodyRatio = 0.5f; // 身体角度缩小倍率
		float chestRatio = 0.7f; // 胸口角度缩小倍率
		float eyesMinAngle = 0f; // 眼睛最小角度
		float eyesMaxAngle = 10f; // 眼睛最大角度
        
		var bodyInfo=AIHandler.cur_body_info[0];
        
		// Rebuilt on every call, and bones whose names do not match get no entry. Radians are
		// turned into degrees with 57.29578, which is 180/π.
		_boneMap.Clear();
		// 计算肢体
		for (int i = 0; i < model.Bones.Length; i ++)
		{
			string name = model.Bones[i].Name;

			if (name.Equals("首"))
			{
				// 点头,左右扭头
				_boneMap.Add(i, Quaternion.Euler(extend_exps[1] * 57.29578f * bodyRatio, -extend_exps[0] * 57.29578f * bodyRatio, -extend_exps[2] * 57.29578f * bodyRatio));
			} else if (name.Equals("頭"))
			{
				// 点头,左右扭头
				_boneMap.Add(i, Quaternion.Euler(extend_exps[1] * 57.29578f * bodyRatio, -extend_exps[0] * 57.29578f * bodyRatio, -extend_exps[2] * 57.29578f * bodyRatio));
			}else if (name.StartsWith("上半身"))
			{
				// 胸口移动
				_boneMap.Add(i, Quaternion.Euler(extend_exps[1] * 57.29578f * 0.6f * chestRatio, -extend_exps[0] * 57.29578f * 0.6f * chestRatio, -extend_exps[2] * 57.29578f * 0.2f * chestRatio));
			}
			
			// 计算眨眼
			if (name.Equals("右目"))
			{
				// 计算移动
				float LeftEyeRotX = (faceInfo.expressions[10] + faceInfo.expressions[11] - (faceInfo.expressions[16] + faceInfo.expressions[17])) * 0.5f * (eyesMaxAngle - eyesMinAngle);
				float EyeRotY = (faceInfo.expressions[15] + faceInfo.expressions[12] - (faceInfo.expressions[14] + faceInfo.expressions[13])) * 0.5f * (eyesMaxAngle - eyesMinAngle);

				Vector3 eyeRotVec = new Vector3(LeftEyeRotX, EyeRotY, 0);
				// Both eyes get the same rotation. With a 10° span, e10 = e11 = 1 and the others 0
				// give 10° of pitch.
				_boneMap.Add(i, Quaternion.Euler(LeftEyeRotX, EyeRotY, 0));
			} else if (name.Equals("左目"))
			{
				// 计算移动
				float LeftEyeRotX = (faceInfo.expressions[10] + faceInfo.expressions[11] - (faceInfo.expressions[16] + faceInfo.expressions[17])) * 0.5f * (eyesMaxAngle - eyesMinAngle);
				float EyeRotY = (faceInfo.expressions[15] + faceInfo.expressions[12] - (faceInfo.expressions[14] + faceInfo.expressions[13])) * 0.5f * (eyesMaxAngle - eyesMinAngle);

				Vector3 eyeRotVec = new Vector3(LeftEyeRotX, EyeRotY, 0);
				_boneMap.Add(i, Quaternion.Euler(LeftEyeRotX, EyeRotY, 0));
			}
			
		}
	}

	/// <summary>
	/// 获取表情索引
	/// </summary>
	/// <param name="model"></param>
	public void InitMorphMotions(MmdModel model)
	{
		morphMotions.Clear();
		
//		开始分析模型，只选择其中口型、眨眼和低级控制的三个人设表情
		for (int i = 0; i < model.Morphs.Length; i++)
		{
			string name = model.Morphs[i].Name;
			int _SideMorphIndex = -1;
			int _CenterMorphIndex = -1;
			
			if (name.Equals("ウィンク") || name.Equals("ウィンク２"))
			{
				_SideMorphIndex = 8;
			}else if (name.Equals("ウィンク右") || name.Equals("ウィンク２右"))
			{
				_SideMorphIndex = 9;
			}else if (name.Equals("あ"))
			{
				_SideMorphIndex = 24;
			}else if (name.Equals("お"))
			{
				_SideMorphIndex = 31;
			}else if (name.Equals("困る"))
			{
				_SideMorphIndex = 2;
			}else if (name.Equals("真面目"))
			{
				_SideMorphIndex = 0;
				_CenterMorphIndex = 1;
			}

			// Channel values that are already claimed are skipped, so the first matching morph
			// wins. The > 0 test also drops the side index 0 set for "真面目", leaving only its
			// center index 1.
			if (_SideMorphIndex > 0 && !morphMotions.Values.Contains(_SideMorphIndex))
			{
				morphMotions.Add(i, _SideMorphIndex);
			}

			if (_CenterMorphIndex > 0 && !morphMotions.Values.Contains(_CenterMorphIndex))
			{
				morphMotions.Add(i, _CenterMorphIndex);
			}
		}
	}
	
	private void UpdateVertexOffsetByMorph(MmdModel model, int index, float rate, Vector3[] output)
	{
		// Near-zero weights are skipped, which also ends recursion through groups early.
		if (rate < 1e-7f)
		{
			return;
		}

		var m = model.Morphs[index];
		switch (m.Type)
		{
			case Morph.MorphType.MorphTypeGroup:
			{
				var datas = m.MorphDatas as Morph.GroupMorph[];
				for (int i = 0; i < datas.Length; i++)
				{
					// Group members scale by their own rate times the parent's, so a rate of 0.8
					// inside a group at 0.5 drives its vertices at 0.4. Other morph types are
					// ignored.
					UpdateVertexOffsetByMorph(model, datas[i].MorphIndex, datas[i].MorphRate * rate, output);
				}
			}
				break;
			case Morph.MorphType.MorphTypeVertex:
			{
				var datas = m.MorphDatas as Morph.VertexMorph[];
				for (int i = 0; i < datas.Length; i++)
				{
					output[datas[i].VertexIndex] += datas[i].Offset * rate;
				}
			}
				break;
		}
	}

	private Dictionary<int, Quaternion> _boneMap = new Dictionary<int,Quaternion>();
	/// <summary>
	/// Returns the same dictionary on every call, so a reference held by the caller sees the next
	/// call's contents.
	/// </summary>
	public Dictionary<int, Quaternion> GetBonePoseImage(MmdModel model)
	{
		UpdateBones(model);
		return _boneMap;
	}
}
