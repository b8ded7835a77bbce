/*
 * Reply model for material details. Each material carries a name, version, archive md5 and
 * checksum, plus CDN entries for cover images and resource content. GetDetailInfoResponse hands
 * this object to the caller without checking result.
 */
using System;

namespace MaterialDownload
{
        public class MaterialDownloadDetailInfo
        {
                public int result;
                public String host;

                public MaterialDetailInfo[] materialList;
        }

        public class MaterialDetailInfo
        {
                //materialID
                public int id;

                //资源名字
                public String name;

                //最新版本
                public int version;

                //资源整体压缩文件的Md5
                public string md5;

                public string checksum;

                //预览图片的url
                public CdnInfo[] cover;

                //下载资源内容信息
                public CdnInfo[] resource;
        }

        //用于请求各种大小素材的Url
        public class CdnInfo
        {
                //CDN服务器地址
                public string cdn;

                //路径，组合起来的下载源
                public string url;

                /// <summary>
                /// Returns the text after the last '/'; for example, "a/b/c.zip" gives "c.zip".
                /// With no '/', LastIndexOf returns -1, so the whole url is returned.
                /// </summary>
                public string FileName()
                {
                        return url.Substring(url.LastIndexOf("/") + 1);
                }
        }
}
