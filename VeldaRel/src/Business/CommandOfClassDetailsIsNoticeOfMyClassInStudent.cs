/*
 * Loads a list from a fixed Public endpoint by GET and deserializes it as ClassSubjectModel items.
 * It fills each SubjectName from PublicBusiness before storing the list as Model. It derives from
 * the generic Command type, sits in the Business.Cmd namespace, and sets its outcome through
 * Enum.LoadResult instead of Common.LoadResult.
 */
using VeldaRel.Common;
using VeldaRel.Business.Params;
using VeldaRel.ViewModel.Account;
using VeldaRel.Business.Model;
using System.Web;
using Newtonsoft.Json;

namespace VeldaRel.Business.Cmd
{

    public class CommandOfClassDetailsIsNoticeOfMyClassInStudent : Command<ClientResult<System.Collections.Generic.IList<ClassSubjectModel>>>
    {
        public CommandOfClassDetailsIsNoticeOfMyClassInStudent()
        {
           this.Uid = 23;
           this.WithoutToken = false;
           Type = RequestType.Get;
        }

        /// <summary>
        /// This method takes nothing from UriParam, so every call of this command requests the same
        /// URI.
        /// </summary>
        public override string Uri()
        {
            string uri = "api/Public/LoadNoticeList";

            return uri;
        }

        protected override void HandleResponseContent(string json)
        {
            var result = JsonConvert.DeserializeObject<ClientResult<System.Collections.Generic.IList<ClassSubjectModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    var infoList = result.Result;
                    foreach (var info in infoList)
                    {
                        info.SubjectName = PublicBusiness.GetSubjectName(info.SubjectId);
                    }
                    this.Model = infoList;
                    this.LoadResult = Enum.LoadResult.Successed;
                }
                else
                {
                    this.LoadResult = Enum.LoadResult.Failed;
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                // This branch runs when the reply deserializes to null, and ErrorMessage stays
                // unset.
                this.LoadResult = Enum.LoadResult.Failed;
            }
        }
    }
}
