/*
 * Read-only bundle of seven values: login state, nickname, version, account, authentication flag,
 * user type and whether there is new information. All are set once by the constructor and cannot
 * change afterwards, because the setters are private.
 */
using VeldaRel.Business.Enum;

namespace VeldaRel.Views.Common.More
{
    public class MoreInfos
    {
        public bool Logined { get; private set; }

        public string NickName { get; private set; }

        public string Version { get; private set; }

        public string Account { get; private set; }

        public bool IsAuthen { get; private set; }

        public UserType Type { get; private set; }

        public bool HasNewInfos { get; private set; }

        public MoreInfos(bool logined, string nickName, string version, string account, bool isAuthen, UserType type, bool hasNewInfos)
        {
            Logined = logined;
            NickName = nickName;
            Version = version;
            Account = account;
            IsAuthen = isAuthen;
            Type = type;
            HasNewInfos = hasNewInfos;
        }
    }
}
