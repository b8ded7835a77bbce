/*
 * Constants for material requests: product identifier, sub-business tag, language, test and online
 * base addresses, form content type, POST method, channel and an icon group name.
 * MaterialDownloadNetHelper reads these to build its base parameters and requests.
 */
namespace MaterialDownload
{
        public class MaterialDownloadConfig
        {
                //合成使用的appId
                public const string app_product_name = "YOUR_APP_PRODUCT_NAME";

                /// <summary>
                /// Sent as the subBiz base parameter.
                /// </summary>
                public const string app_subBiz = "VIRTUAL_LIVE";

                public const string app_language = "zh-CN";


                //测试URL
                public const string request_test_url = "https://test.material.example";

                // 线上URL
                public const string request_online_url = "https://api.material.example";


                //contentType的格式
                public const string request_contentType = "application/x-www-form-urlencoded";

                //联网请求方式
                public const string request_method = "POST";

                public const string app_channel = "FentaRo";
                
                //虚拟形象在AE工程中的群组Name
                public const string iconName = "Icon";
        }
}
