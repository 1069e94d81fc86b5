// Stand-in for the NIM IM SDK (not served by any package registry): only the members this project uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NIM.User
{
    public class UserNameCard
    {
        public string AccountId { get; set; }
        public string NickName { get; set; }
    }

    public class UserNameCardChangedArgs : EventArgs
    {
        public List<UserNameCard> UserNameCardList { get; set; }
    }

    /// <summary>
    /// Name cards of the accounts registered in this process; ids without a card are left out of
    /// the answers.
    /// </summary>
    public static class UserAPI
    {
        public static event EventHandler<UserNameCardChangedArgs> UserNameCardChangedHandler;

        internal static void RaiseChanged(UserNameCard card)
        {
            if (UserNameCardChangedHandler != null)
            {
                UserNameCardChangedHandler(null, new UserNameCardChangedArgs { UserNameCardList = new List<UserNameCard> { card } });
            }
        }

        public static void GetUserNameCard(List<string> accountIds, Action<UserNameCard[]> handler)
        {
            UserNameCard[] cards;
            lock (NimStore.Lock)
            {
                cards = accountIds.Where(id => NimStore.Cards.ContainsKey(id)).Select(id => NimStore.Cards[id]).ToArray();
            }
            handler(cards);
        }

        public static void QueryUserNameCardOnline(List<string> accountIds, Action<UserNameCard[]> handler)
        {
            GetUserNameCard(accountIds, handler);
        }
    }
}
