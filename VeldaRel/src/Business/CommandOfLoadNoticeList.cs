/*
 * Holds four notice commands: two loaders of paged notice lists, a system notice list, and a check
 * of whether an account has new system notices. The list commands share one reply pattern. Each
 * deserializes a ClientResult wrapping a PagedList and stores it in Model. Each sets EndPage when
 * a page past index 0 comes back short. The two system notice commands send no token, while the
 * other two do.
 */
using System;
using System.Linq;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Bridger;
using VeldaRel.Util.Paged;

namespace VeldaRel.Business
{
    /// <summary>
    /// 学校公告（类型（教师发布的班级公告，学校发布的公告））
    /// </summary>
    public class CommandOfLoadNoticeList : Command
    {
        /// <summary>
        /// Lets a caller pick the Uid through CmdType while keeping this route and reply handling;
        /// the enum value is cast directly to int.
        /// </summary>
        public CommandOfLoadNoticeList(CmdType type = CmdType.LoadNoticeList)
        {
            this.Uid = (int)type;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        /// <summary>
        /// A call with no arguments binds to this constructor, since C# prefers the overload that
        /// needs no default arguments. So new CommandOfLoadNoticeList() gets Uid 52 rather than
        /// CmdType.LoadNoticeList.
        /// </summary>
        public CommandOfLoadNoticeList()
        {
            this.Uid = 52;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Public/LoadNoticeList";
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<PagedList<NoticeModel>> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<PagedList<NoticeModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    this.Model = result.Result;
                    // With PageSize 15 and PageIndex 2, 15 notices give Successed and 6 notices
                    // give EndPage; PageIndex 0 always gives Successed.
                    if (result.Result.PageIndex >= 1 && result.Result.Items.Count < result.Result.PageSize)
                    {
                        this.LoadResult = LoadResult.EndPage;
                    }
                    else
                    {
                        this.LoadResult = LoadResult.Successed;
                    }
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
    }

    /// <summary>
    /// 系统公告
    /// </summary>
    public class CommandOfIsNewInSystemNotice : Command
    {
        public CommandOfIsNewInSystemNotice()
        {
            this.Uid = 96;
            // WithoutToken is true for both system notice commands, while the other commands in
            // this file set it false.
            this.WithoutToken = true;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            // UriParam must be a boxed int account id. string.Format inserts it, so 42 gives
            // api/Public/IsNewInSystemNotice?accountId=42.
            string url = string.Format("api/Public/IsNewInSystemNotice?accountId={0}", (int)this.UriParam);
            return url;
        }

        protected override void HandleResponseContent(string json)
        {
            // The bool payload goes to HandleRequestResult unchanged; this class does not
            // interpret it.
            ClientResult<bool> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<bool>>(json);
            this.HandleRequestResult(result);
        }
    }

    /// <summary>
    /// 系统公告
    /// </summary>
    public class CommandOfLoadSystemNoticeList : Command
    {
        public CommandOfLoadSystemNoticeList()
        {
            // Shares Uid 96 with CommandOfIsNewInSystemNotice and, like it, sends no token.
            this.Uid = 96;
            this.WithoutToken = true;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Public/LoadSystemNoticeList";
        }

        protected override void HandleResponseContent(string json)
        {
            // Reply handling mirrors CommandOfLoadNoticeList, only with SystemNoticeModel items.
            ClientResult<PagedList<SystemNoticeModel>> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<PagedList<SystemNoticeModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    this.Model = result.Result;
                    if (result.Result.PageIndex >= 1 && result.Result.Items.Count < result.Result.PageSize)
                    {
                        this.LoadResult = LoadResult.EndPage;
                    }
                    else
                    {
                        this.LoadResult = LoadResult.Successed;
                    }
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
    }

    /// <summary>
    /// 学校公告
    /// </summary>
    public class CommandOfLoadSchoolNoticeList : Command
    {
        public CommandOfLoadSchoolNoticeList()
        {
            // Same Uid 52 as the parameterless CommandOfLoadNoticeList, but this posts to
            // api/Teacher/LoadSchoolNoticeList and reads SchoolNoticeModel items.
            this.Uid = 52;
            this.WithoutToken = false;
            this.Type = Bridger.RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Teacher/LoadSchoolNoticeList";
        }

        protected override void HandleResponseContent(string json)
        {
            ClientResult<PagedList<SchoolNoticeModel>> result = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientResult<PagedList<SchoolNoticeModel>>>(json);
            if (result != null)
            {
                if (result.Success && result.Result != null)
                {
                    this.Model = result.Result;
                    if (result.Result.PageIndex >= 1 && result.Result.Items.Count < result.Result.PageSize)
                    {
                        this.LoadResult = LoadResult.EndPage;
                    }
                    else
                    {
                        this.LoadResult = LoadResult.Successed;
                    }
                }
                else
                {
                    this.LoadResult = LoadResult.Failed;
                    // A null reply object leaves ErrorMessage untouched and only sets Failed.
                    this.ErrorMessage = result.Message;
                }
            }
            else
            {
                this.LoadResult = LoadResult.Failed;
            }
        }
    }
}
