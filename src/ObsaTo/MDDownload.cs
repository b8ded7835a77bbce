/*
 * Runs one material download as a chain of states on a named FSM. An MDDownload owns the FSM and
 * the per-run fields: id, type, source index and detail info. Every nested state reads and writes
 * these through fsm.Owner. The run goes from prepare, to detail info (taken from
 * AppManager.MDManager's cache or requested), to download, to an MD5 check for non-cover items, to
 * unzip or copy, to recording the checksum, and ends in the success or failed state. The failed
 * state retries once from the second source, and both end states report through UpdateFinish.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BrataTra;
using UnityEngine;
using MaterialDownload;
using ObsaTo.HotUpdate;
using UnityEngine.Events;
using System;
using System.Xml.Serialization;
using AppMain;

namespace ObsaTo
{
    public abstract class UpdateState : FsmState<MDDownload> { }
    public class MDDownload
    {
        /// <summary>
        /// Created by StartDownload and set back to null by UpdateFinish; CurrentState returns null
        /// while it is null.
        /// </summary>
        IFsm<MDDownload> m_InternalFsm;

        System.Action<bool> m_FinishCallBack;
        System.Action<long, long, long, float> m_UpdateCallBack;

        int m_DownId;
        MaterialItemType m_Type;
        /// <summary>
        /// Selects the entry of the detail info's cover or resource list: 0 on the first attempt, 1
        /// after UpdateFailedState switches to the fallback.
        /// </summary>
        int m_Index;
       
        /// <summary>
        /// Resets m_Index to 0 and builds a fresh FSM on each call; the name joins the id and the
        /// enum's name, so id 42 with type RES gives "MDDownload42RES".
        /// </summary>
        public void StartDownload(int id, MaterialItemType type, System.Action<bool> finishCallBack = null, System.Action<long, long, long, float> updateCallBack = null)
        {
            m_DownId = id;
            m_Type = type;
            m_FinishCallBack = finishCallBack;
            m_UpdateCallBack = updateCallBack;
            m_Index = 0;

            m_InternalFsm = AppManager.Fsm.CreateFsm("MDDownload" + id + type, this,
               new PrepareState(), 
               new RequestDetailInfoState(), 
               new DownloadFilesState(),
               new FileMd5CheckState(), 
               new UnZipFilesState(), 
               new HandlerFilesState(),
               new UpdateSuccessState(),
               new UpdateFailedState());

            m_InternalFsm.Start<PrepareState>();
        }
        public UpdateState CurrentState
        {
            get
            {
                if (m_InternalFsm == null)
                {
                    return null;
                }

                return (UpdateState)m_InternalFsm.CurrentState;
            }
        }

        /// <summary>
        /// Destroys the FSM and clears the field before the callback runs, so CurrentState already
        /// reports null inside the callback and a second call skips the destroy.
        /// </summary>
        void UpdateFinish(bool isSuccess)
        {
            if (m_InternalFsm != null)
            {
                AppManager.Fsm.DestroyFsm(m_InternalFsm);
                m_InternalFsm = null;
            }

            if (m_FinishCallBack != null)
            {
                m_FinishCallBack(isSuccess);
            }
        }
        /// <summary>
        /// Reads the entry at m_Index from the cover list for COVER items and from the resource
        /// list for every other type; materialDetailInfo must already be set by
        /// RequestDetailInfoState.
        /// </summary>
        private string GetDownloadUrl()
        {
            if (m_Type == MaterialItemType.COVER)
            {
                return materialDetailInfo.cover[m_Index].url;
            }
            return materialDetailInfo.resource[m_Index].url;
        }

        /// <summary>
        /// Uses the same list choice as GetDownloadUrl; the MD5 and unzip states look for the
        /// downloaded file under this name, below DownloadPath plus DOWNLOAD_DIR.
        /// </summary>
        private string GetDownloadFileName()
        {
            if (m_Type == MaterialItemType.COVER)
            {
                return materialDetailInfo.cover[m_Index].FileName();
            }
            return materialDetailInfo.resource[m_Index].FileName();
        }

        public class PrepareState : UpdateState
        {
            public override void OnEnter(IFsm<MDDownload> fsm)
            {
                // Creates the download root before any later state works under it; CreateDirectory
                // also creates missing parent folders.
                string downloadDir = FilePath.DownloadPath;
                if (!Directory.Exists(downloadDir))
                {
                    Directory.CreateDirectory(downloadDir);
                }

                ChangeState<RequestDetailInfoState>(fsm);
            }

        }
        /// <summary>
        /// Set by RequestDetailInfoState and read by the path helpers, the MD5 check and the failed
        /// state's retry test.
        /// </summary>
        MaterialDownload.MaterialDetailInfo materialDetailInfo;
        public class RequestDetailInfoState : UpdateState
        {
            /// <summary>
            /// Kept so the network callback, which runs after OnEnter has returned, can reach the
            /// owner and change state.
            /// </summary>
            IFsm<MDDownload> m_Fsm;
            public override void OnEnter(IFsm<MDDownload> fsm)
            {
                m_Fsm = fsm;
                // Detail info already cached by MDManager skips the request; otherwise the
                // response handler below chooses the next state.
                m_Fsm.Owner.materialDetailInfo = AppManager.MDManager.GetMaterialDetailInfo(m_Fsm.Owner.m_DownId);
                if (m_Fsm.Owner.materialDetailInfo == null)
                {
                    MaterialDownloadNetHelper.Instance().GetDetailInfoResponse(new System.Action<object>(GetDetailInfoResponse),
                            fsm.Owner.m_DownId);
                }
                else
                {
                    ChangeState<DownloadFilesState>(m_Fsm);
                }
            }

            /// <summary>
            /// A failed request passes null, which adds nothing, so the run ends in the failed
            /// state.
            /// </summary>
            private void GetDetailInfoResponse(object obj)
            {
                MaterialDownloadDetailInfo materialDownloadDetailInfo = obj as MaterialDownloadDetailInfo;
                if (materialDownloadDetailInfo != null)
                    AppManager.MDManager.AddMaterialDetailInfo(materialDownloadDetailInfo);

                // Reads back from the manager rather than from the response, so the owner gets the
                // entry for its own id even when the response held several materials.
                m_Fsm.Owner.materialDetailInfo = AppManager.MDManager.GetMaterialDetailInfo(m_Fsm.Owner.m_DownId);
                if (m_Fsm.Owner.materialDetailInfo == null)
                {
                    ChangeState<UpdateFailedState>(m_Fsm);
                }
                else
                {
                    ChangeState<DownloadFilesState>(m_Fsm);
                }
            }

         
        }

        public class DownloadFilesState : UpdateState
        {

            FileDownload fileDownload;
            string verifiedUrl = null;

            IFsm<MDDownload> m_Fsm;
            public override void OnEnter(IFsm<MDDownload> fsm)
            {
                m_Fsm = fsm;
                Init();
                // StartCoroutine lets OnEnter return at once; the next state is chosen later from
                // inside the coroutine.
                AppManager.appAppManager.StartCoroutine(StartDownloadResZip());
            }

            void Init()
            {
                verifiedUrl = m_Fsm.Owner.GetDownloadUrl();
                Debug.Log("DownloadFilesState url:" + verifiedUrl);
            }
            IEnumerator StartDownloadResZip()
            {
                fileDownload = new FileDownload(verifiedUrl);
                fileDownload.Start();

                // Polls once per frame until FileDownload reports done or its TimeOut check fires.
                // A timeout is turned into a finished download with the TimeOut status, so the
                // checks below handle it.
                while (!fileDownload.isFinish)
                {
                    if (fileDownload.TimeOut())
                    {
                        fileDownload.isFinish = true;
                        fileDownload.errorStatus = AsyncHttpDownload.EErrorStatus.TimeOut;
                        break;
                    }
                    //兼容低端机，避免卡顿
                    yield return null;
                }

                // A timed-out transfer is aborted and dropped before failing; any other error goes
                // to the failed state without Abort.
                if (fileDownload.errorStatus == AsyncHttpDownload.EErrorStatus.TimeOut)
                {
                    fileDownload.Abort();
                    fileDownload = null;
                    ChangeState<UpdateFailedState>(m_Fsm);
                }
                else if (fileDownload.errorStatus != AsyncHttpDownload.EErrorStatus.NoneError)
                {
                    ChangeState<UpdateFailedState>(m_Fsm);
                }
                else
                {
                    //下载成功

                    if (m_Fsm.Owner.m_Type == MaterialItemType.COVER)
                    {
                        // Cover items go straight to UnZipFilesState, which copies them; every
                        // other type passes through the MD5 check first.
                        ChangeState<UnZipFilesState>(m_Fsm);
                    }
                    else
                    {
                        ChangeState<FileMd5CheckState>(m_Fsm);
                    }
                }
            }
         
        }

        public class FileMd5CheckState : UpdateState
        {
            string resDownloadFile;
            public override void OnEnter(IFsm<MDDownload> fsm)
            {
                // The path is DownloadPath + DOWNLOAD_DIR + file name, joined with no separator,
                // so any slash has to be part of the constants.
                resDownloadFile = FilePath.DownloadPath + DownloadConst.DOWNLOAD_DIR + fsm.Owner.GetDownloadFileName();
                if (File.Exists(resDownloadFile))
                {
                    //进行文件md5的校验
                    if (IsMd5Match(fsm))
                    {
                        ChangeState<UnZipFilesState>(fsm);
                    }
                    else
                    {
                        //校验不通过，需要删除下载内容
                        File.Delete(resDownloadFile);
                        // A mismatch deletes the file and fails this source; the failed state tries
                        // the fallback once, then ends the run.
                        ChangeState<UpdateFailedState>(fsm);

                    }
                }
                else
                {
                    //状态不对，退回下载状态
                    ChangeState<DownloadFilesState>(fsm);
                }
            }

            /// <summary>
            /// Hashes the file on disk and compares it with materialDetailInfo.md5 after
            /// lowercasing both, so "AB12" and "ab12" count as equal.
            /// </summary>
            bool IsMd5Match(IFsm<MDDownload> fsm)
            {
                string resDownloadFileMd5 = GameUtils.GetMD5Hash(resDownloadFile);

                string callBackMd5 = fsm.Owner.materialDetailInfo.md5;
                return resDownloadFileMd5.ToLower().Equals(callBackMd5.ToLower());
            }

        }

        public class UnZipFilesState : UpdateState
        {

            string resDownloadFile;
            string targetDir;
            public override void OnEnter(IFsm<MDDownload> fsm)
            {
                resDownloadFile = FilePath.DownloadPath + DownloadConst.DOWNLOAD_DIR + fsm.Owner.GetDownloadFileName();
                // Each material gets its own folder, DownloadPath + UPDATE_DIR + id; for id 42
                // that is UPDATE_DIR followed by 42.
                targetDir = FilePath.DownloadPath + DownloadConst.UPDATE_DIR + fsm.Owner.m_DownId;

                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }

                //启动协程解压
                if (fsm.Owner.m_Type == MaterialItemType.RES)
                {
                    // Only RES items are unzipped; every other type, COVER included, takes the
                    // copy path.
                    AppManager.appAppManager.StartCoroutine(StartUnCompressResZip(fsm));
                }
                else
                {
                    CopyIcon(fsm);
                }
            }

            void CopyIcon(IFsm<MDDownload> fsm)
            {
                if (File.Exists(resDownloadFile))
                {
                    // The cover lands as Icon_42.png for id 42. An existing copy is deleted first
                    // because File.Copy without overwrite throws when the target exists.
                    string coverFile = targetDir+"/Icon_"+fsm.Owner.m_DownId+".png";

                    if (File.Exists(coverFile))
                        File.Delete(coverFile);


                    File.Copy(resDownloadFile, coverFile);
                }
                // Moves on to HandlerFilesState whether or not the downloaded file existed.
                ChangeState<HandlerFilesState>(fsm);
            }

            /// <summary>
            /// The unzip runs before the first yield, so the whole extraction happens in the frame
            /// that started the coroutine.
            /// </summary>
            IEnumerator StartUnCompressResZip(IFsm<MDDownload> fsm)
            {
                if (File.Exists(resDownloadFile))
                {
                    ZipUtils.UnZip(resDownloadFile, targetDir);
                }
                ChangeState<HandlerFilesState>(fsm);
                yield return null;
            }
        }


        public class HandlerFilesState : UpdateState
        {
            IFsm<MDDownload> m_Fsm;
            public override void OnEnter(IFsm<MDDownload> fsm)
            {
                m_Fsm = fsm;
                // Saving finishes before the success state is entered, so the record is in place
                // when the caller's callback runs.
                SaveDownloadData(fsm.Owner.m_DownId, fsm.Owner.m_Type);
                ChangeState<UpdateSuccessState>(m_Fsm);
            }

            // 保存下载的信息
            void SaveDownloadData(int id, MaterialItemType type)
            {
                // Records only non-cover items, and only when detail info for the id is in
                // materialDetailList; otherwise nothing is stored and the run still succeeds.
                if (type == MaterialItemType.COVER)
                    return;
                if (!AppManager.MDManager.materialDetailList.ContainsKey(id))
                    return;

                MaterialDBInfo data = new MaterialDBInfo()
                {
                    id = id,
                    checksum = AppManager.MDManager.materialDetailList[id].checksum,
                };
                // MDManager.IsHaveUpdate compares this stored checksum with the brief list's
                // checksum, so while the two match the material is not downloaded again.
                MaterialDBInfoData.data.AddItem(data);
                MaterialDBInfoData.Instance2Json();
            }

        }

        /// <summary>
        /// Final state: hands true to UpdateFinish, which removes the FSM and calls the finish
        /// callback.
        /// </summary>
        public class UpdateSuccessState : UpdateState
        {
            public override void OnEnter(IFsm<MDDownload> fsm)
            {
                fsm.Owner.UpdateFinish(true);
            }
        }

        public class UpdateFailedState : UpdateState
        {
            public override void OnEnter(IFsm<MDDownload> fsm)
            {
                // The first failure switches to the fallback source at index 1 and downloads
                // again; a second failure, or one with no detail info loaded, ends the run with false.
                if (fsm.Owner.m_Index == 0 && fsm.Owner.materialDetailInfo != null)
                {
                    fsm.Owner.m_Index = 1;
                    ChangeState<DownloadFilesState>(fsm);
                }
                else
                    fsm.Owner.UpdateFinish(false);
            }
        }
    }

}
