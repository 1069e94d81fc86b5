/*
 * Loads a school image list with a token-free GET built from the account and user type in a
 * SchoolImageListParams. Before storing the model, it prefixes the returned SchoolImageUrl to each
 * image name. The reply is handled here rather than through HandleRequestResult, so success sets
 * Successed, not AllLoaded, and Model is assigned only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Business.Model;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.Bridger;

namespace VeldaRel.Business
{
    public class CommandOfGetSchoolImageList : Command
    {
        #region 构造函数
        public CommandOfGetSchoolImageList()
        {
            this.Uid = 76;
            this.WithoutToken = true;//不用Token
            this.Type = RequestType.Get;//get
        }
        public override string Uri()
        {
            // UriParam must be a SchoolImageListParams. The account is URL-converted, imagetype is
            // fixed at 2, and UserType is appended in its string form.
            SchoolImageListParams param = (SchoolImageListParams)this.UriParam;

            string result = "api/Account/GetSchoolImageList2?account=" + 
                DradarelStringConverter.GetUrlUtf8String(param.Account) + "&imagetype=2&usertype=" + param.UserType;
                
            return result;
        }

        /// <summary>
        /// 处理请求内容
        /// </summary>
        /// <param name="json"></param>
        protected override void HandleResponseContent(string json)
        {
            ClientResult<SchoolImageListModel> result = JsonConvert.DeserializeObject<ClientResult<SchoolImageListModel>>(json);
            if (result != null)
            {
                // A successful reply with a null ImageList is treated as a failure and carries the
                // server's message.
                if (result.Success && result.Result != null && result.Result.ImageList != null)
                {
                    // 加图片域名
                    string head = result.Result.SchoolImageUrl;
                    // If SchoolImageUrl is blank, every name is kept exactly as sent.
                    if (!string.IsNullOrWhiteSpace(head))
                    {
                        // Only non-blank names get the prefix; for head "img/" and name "a.png"
                        // the result is "img/a.png".
                        IEnumerable<SchoolImage> notNull = result.Result.ImageList.Where(t => !string.IsNullOrWhiteSpace(t.Name));
                        foreach (SchoolImage p in notNull)
                        {
                            p.Name = head + p.Name;
                        }
                    }

                    this.LoadResult = LoadResult.Successed;
                    this.Model = result.Result;
                }
                else
                {
                    this.LoadResult = LoadResult.Failed;
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }
        #endregion
    }
}
