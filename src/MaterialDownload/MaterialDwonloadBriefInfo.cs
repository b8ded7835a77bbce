/*
 * Reply model for material group briefs: a result code, a host, and groups that each hold brief
 * entries with an id and a checksum. After parsing, Init indexes groups by groupId and materials
 * by id. GetGroupMaterial and GetMaterial read those dictionaries, so Init must be called first.
 * IsSuccess treats result 1 as success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MaterialDownload
{
        public class MaterialDownloadBriefInfo
        {
                public int result;
                public String host;
                
                public GroupMaterials[] groupMaterials;
                /// <summary>
                /// Null until Init runs.
                /// </summary>
                private Dictionary<int, GroupMaterials> groupMaterialsDic;
                private Dictionary<int, MaterialBriefInfo> briefMaterialsDic;

                /// <summary>
                /// Dictionary.Add throws on a duplicate group id, or on a material id repeated
                /// anywhere across the groups. A null groupMaterials or material array also throws.
                /// In GetTotalInfoResponse, such an exception turns the whole reply into null.
                /// </summary>
                public void Init()
                {
                        groupMaterialsDic = new Dictionary<int, GroupMaterials>();
                        briefMaterialsDic = new Dictionary<int, MaterialBriefInfo>();

                        foreach (var groupMaterial in groupMaterials)
                        {
                                Debug.Log("materialGroup groupId:" + groupMaterial.groupId + ",groupType:" + groupMaterial.groupType
                                          + ",version:" + groupMaterial.version);
                                groupMaterialsDic.Add(groupMaterial.groupId, groupMaterial);
                                foreach (var materialBriefInfo in groupMaterial.material)
                                {
                                        Debug.Log("material id:" + materialBriefInfo.id + ",checksum:" + materialBriefInfo.checksum);
                                        briefMaterialsDic.Add(materialBriefInfo.id, materialBriefInfo);
                                }
                        }
                }

                /// <summary>
                /// Returns null for an unknown group id rather than throwing.
                /// </summary>
                public GroupMaterials GetGroupMaterial(int groupId)
                {
                    

                        if (groupMaterialsDic.ContainsKey(groupId))
                        {
                                return groupMaterialsDic[groupId];
                        }

                        return null;
                }

                /// <summary>
                /// Returns null for an unknown material id; ids are unique across all groups, as
                /// Init enforces.
                /// </summary>
                public MaterialBriefInfo GetMaterial(int materialId)
                {

                        if (briefMaterialsDic.ContainsKey(materialId))
                        {
                                return briefMaterialsDic[materialId];
                        }

                        return null;
                }

                /// <summary>
                /// Only 1 counts as success; any other value, including 0, fails.
                /// </summary>
                public bool IsSuccess()
                {
                        return result == 1;
                }
        }

        public class GroupMaterials
        {
                public int groupId;
                public int version;
                public int groupType;
                public MaterialBriefInfo[] material;
        }

        public class MaterialBriefInfo
        {
                //material的原始md5,用于断点续传和下载成功后校验
                public String checksum;

                public int id;
        }
}
