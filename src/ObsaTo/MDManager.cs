/*
 * Holds the brief list of materials and a per-id cache of detail info, and starts an MDDownload
 * run only for ids whose checksum differs from the locally stored record. Init loads the local
 * record before it requests the brief list. The brief response resets the detail cache.
 */
using System;
using System.Collections.Generic;
using MaterialDownload;
using UnityEngine;
using AppMain;

namespace ObsaTo
{
    public class MDManager
    {

        public  MaterialDownloadBriefInfo materialBriefInfo;
		public Dictionary<int, MaterialDownload.MaterialDetailInfo> materialDetailList;

        public void Init()
        {
            LoadLocalJsonData();
            MaterialDownloadNetHelper.Instance().GetTotalInfo(new System.Action<object>(GetBriefInfoResponse));
        }

        public void GetBriefInfoResponse(object obj)
        {
            materialBriefInfo = obj as MaterialDownloadBriefInfo;
            // A new brief response replaces the detail cache with an empty dictionary, so the next
            // download requests any detail fetched earlier again.
            materialDetailList = new Dictionary<int, MaterialDownload.MaterialDetailInfo>() ;
        }

        public void LoadLocalJsonData()
        {
            MaterialDBInfoData.Json2Instance();
        }
        public void StartDownload(int id,MaterialItemType  type, System.Action<bool> finishCallBack = null, System.Action<long, long, long, float> updateCallBack = null)
        {
            // When no update is found the callback gets true and no download starts; this also
            // happens before the brief list has arrived.
            if(!IsHaveUpdate(id))
            {
                if (finishCallBack != null)
                    finishCallBack(true);

                Debug.Log("Material not need update！");
                return;
            }
            MDDownload updateHandler = new MDDownload();
            updateHandler.StartDownload(id,type, finishCallBack, updateCallBack);
        }

        /// <summary>
        /// Returns false with no brief list or no brief entry, true when no local record exists,
        /// and otherwise whether the checksums differ.
        /// </summary>
        public bool IsHaveUpdate(int id)
        {
            if (materialBriefInfo ==null)
                return false;

            MaterialBriefInfo info = materialBriefInfo.GetMaterial(id);

            if (info == null)
                return false;

            MaterialDBInfo dbInfo = MaterialDBInfoData.data.GetMaterialInfo(id);
            if (dbInfo == null)
                return true;

            return !info.checksum.Equals(dbInfo.checksum);
        }


		public void AddMaterialDetailInfo(MaterialDownloadDetailInfo infos)
		{
			// A later item with the same id overwrites an earlier one.
			foreach (var item in infos.materialList) {
				if (!materialDetailList.ContainsKey (item.id)) {
					materialDetailList.Add (item.id, item);
				} else {
					materialDetailList [item.id] = item;
				}
			}
		}

		public MaterialDownload.MaterialDetailInfo GetMaterialDetailInfo(int id){
			if (materialDetailList.ContainsKey (id)) {
				return materialDetailList [id];
			} else {
				return null;
			}
		}

	}


}
