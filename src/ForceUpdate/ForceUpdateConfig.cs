/*
 * Constant settings for update requests: a product identifier, language tag, test and online base
 * addresses, a form-encoded content type, the POST method and a channel tag. None of the code here
 * reads or combines them.
 */
namespace ForceUpdate
{
        public class ForceUpdateConfig
        {
                //品牌标识
                public const string app_product_name = "YOUR_APP_PRODUCT_NAME";

                public const string app_language = "zh-CN";
                
                //测试URL
                public const string request_test_url = "https://test.material.example";

                // 线上URL
                public const string request_online_url = "https://api.material.example";
                
                //contentType的格式
                public const string request_contentType = "application/x-www-form-urlencoded";

                //联网请求方式
                public const string request_method = "POST";

                /// <summary>
                /// Same channel value as MaterialDownloadConfig.app_channel.
                /// </summary>
                public const string app_channel = "FentaRo";
        }
}
