// Stand-in for the NIM IM SDK (not served by any package registry): only the members this project uses.
using System;
using System.Collections.Generic;
using NIM.Friend.Delegate;

namespace NIM.Friend
{
    public enum NIMFriendChangeType
    {
        DeletedFriend,
        RequestFriend,
        BatchProfileSync,
        UpdatedFriend
    }

    public enum NIMVerifyType
    {
        Request,
        VerifyRequest
    }

    public class NIMFriendProfile
    {
        public string AccountId { get; set; }
        public string Alias { get; set; }
    }

    public class NIMFriends
    {
        public NIMFriendProfile[] ProfileList { get; set; }
    }

    public abstract class NIMFriendChangedInfo
    {
        public NIMFriendChangeType ChangedType { get; protected set; }
    }

    public class FriendDeletedInfo : NIMFriendChangedInfo
    {
        public FriendDeletedInfo() { ChangedType = NIMFriendChangeType.DeletedFriend; }
        public string AccountId { get; set; }
    }

    public class FriendRequestInfo : NIMFriendChangedInfo
    {
        public FriendRequestInfo() { ChangedType = NIMFriendChangeType.RequestFriend; }
        public string AccountId { get; set; }
        public NIMVerifyType VerifyType { get; set; }
    }

    public class FriendListSyncInfo : NIMFriendChangedInfo
    {
        public FriendListSyncInfo() { ChangedType = NIMFriendChangeType.BatchProfileSync; }
        public List<NIMFriendProfile> ProfileCollection { get; set; }
    }

    public class FriendUpdatedInfo : NIMFriendChangedInfo
    {
        public FriendUpdatedInfo() { ChangedType = NIMFriendChangeType.UpdatedFriend; }
        public NIMFriendProfile Profile { get; set; }
    }

    public class NIMFriendProfileChangedArgs : EventArgs
    {
        public NIMFriendChangedInfo ChangedInfo { get; set; }
    }

    /// <summary>
    /// The in-process service offers no way to add friends, so the friend list is empty.
    /// </summary>
    public static class FriendAPI
    {
        public static event EventHandler<NIMFriendProfileChangedArgs> FriendProfileChangedHandler;

        public static void GetFriendsList(GetFriendsListResultDelegate handler)
        {
            handler(new NIMFriends { ProfileList = new NIMFriendProfile[0] });
        }
    }
}

namespace NIM.Friend.Delegate
{
    public delegate void GetFriendsListResultDelegate(NIMFriends result);
}
