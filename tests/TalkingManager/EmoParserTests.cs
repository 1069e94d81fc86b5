using System.Collections.Generic;
using System.Linq;
using fc_talking_manager_org_datalib;
using Xunit;

namespace VeldaRel.Tests.TalkingManager
{
    /// <summary>
    /// Splitting message text into the items a chat bubble shows.
    /// </summary>
    public class EmoParserTests
    {
        [Fact]
        public void FilterNewLine_GivesEachLineBreakItsOwnItem()
        {
            MessageItem icon = new MessageItem() { msgType = EnumType.MessageType.msgIcon, filePath = "emoji_01.png" };
            List<MessageItem> items = EmoParser.FilterNewLine(new List<MessageItem>()
            {
                new MessageItem() { msgType = EnumType.MessageType.msgText, msgContent = "a\n\nb" },
                icon,
                new MessageItem() { msgType = EnumType.MessageType.msgText, msgContent = "c\n" }
            });

            // Each line break becomes its own "\n" item, two breaks in a row stay two items, and
            // the icon passes through unchanged with null content at index 4.
            Assert.Equal(new[] { "a", "\n", "\n", "b", null, "c", "\n" }, items.Select(m => m.msgContent));
            Assert.Same(icon, items[4]);
        }

        [Fact]
        public void ParseFromReceivedMsg_WithoutCatalogueAddsNothing()
        {
            List<MessageItem> items = new List<MessageItem>();
            // With no emoticon catalogue loaded, even text with a bracketed tag yields no items at
            // all.
            EmoParser.ParseFromReceivedMsg("hi [微笑]", ref items);
            Assert.Empty(items);
        }
    }
}
