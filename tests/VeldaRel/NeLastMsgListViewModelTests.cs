using System.Collections.Generic;
using fc_talking_manager_org_datalib;
using NIM.Session;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Ne;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The message centre's recent list: server notices first, chat sessions after them.
    /// </summary>
    public class NeLastMsgListViewModelTests
    {
        /// <summary>
        /// A 32-character id is read as a person and gives a P2P session, while the short numeric
        /// id is read as a class team.
        /// </summary>
        private const string PersonId = "0123456789abcdef0123456789abcdef";

        [Fact]
        public void Add_SessionAgain_UpdatesUnreadWithoutDuplicating()
        {
            var vm = new NeLastMsgListViewModel();
            vm.Add(new BdRecentSession { Id = "1234567", senderId = "a", msgNumber = 2 });
            vm.Add(new BdRecentSession { Id = PersonId, senderId = "b", msgNumber = 1 });
            // The same Id again updates the existing entry's unread count and sender instead of
            // adding a second entry.
            vm.Add(new BdRecentSession { Id = "1234567", senderId = "c", msgNumber = 5 });

            Assert.Equal(2, vm.Items.Count);
            Assert.Equal(NIMSessionType.kNIMSessionTypeTeam, vm.Items[0].SessionType);
            Assert.Equal(NeMsgType.Class, vm.Items[0].Type);
            Assert.Equal(5, vm.Items[0].NoSeeCount);
            Assert.Equal("c", vm.Items[0].SenderAccId);
            Assert.Equal(NIMSessionType.kNIMSessionTypeP2P, vm.Items[1].SessionType);
            // A person's name stays empty until UpdateNickName supplies it.
            Assert.Equal(string.Empty, vm.Items[1].TypeName);
        }

        [Fact]
        public void Reset_DropsNoticesOnly_UnlessAll()
        {
            var vm = new NeLastMsgListViewModel();
            vm.Add(new BdRecentSession { Id = PersonId, senderId = "b", msgNumber = 0 });
            vm.AddMsgNotice(new List<NeNewsViewModel> { new NeNewsViewModel { TypeCode = 1, TypeName = "系统消息", NoSeeCount = 3 } });

            // Notices are placed ahead of chat sessions.
            Assert.Equal(NeMsgType.System, vm.Items[0].Type);
            vm.UpdateNickName(new Dictionary<string, string> { { PersonId, "Li" } });
            Assert.Equal("Li", vm.Items[1].TypeName);

            // Reset without an argument removes notices and keeps sessions; Reset(true) removes
            // both.
            vm.Reset();
            Assert.Single(vm.Items);
            Assert.Equal(PersonId, vm.Items[0].NeAccId);

            vm.Reset(true);
            Assert.Empty(vm.Items);
        }
    }
}
