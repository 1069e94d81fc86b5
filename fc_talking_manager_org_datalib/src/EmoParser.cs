/*
 * Loads an emoticon table from an XML file beside the executing assembly, keyed by tag text, and
 * uses it to split chat text into ordered text and icon items. LoadEmo must run first, because
 * ParseFromReceivedMsg adds nothing until a load has succeeded. FilterNewLine then breaks text
 * items at each '\n' so that every newline becomes its own item. GetEmoj and GetEmoTagFromPath
 * read the same shared dictionary, one to list every loaded icon and the other to map a file path
 * back to its tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace fc_talking_manager_org_datalib
{
    public static class EmoParser
    {
        private const string EMOTICON_EMOTICON_TAG = "Tag";
        private const string EMOTICON_EMOTICON_FILE = "File";

        private class Emoticon
        {
            public string tag;
            public string file;
            public string path;
        }

        /// <summary>
        /// Keyed by the Tag attribute, so a later XML entry with the same tag replaces the earlier
        /// one. Only LoadEmo fills it.
        /// </summary>
        private static Dictionary<string, Emoticon> g_emoticon = new Dictionary<string, Emoticon>();
        /// <summary>
        /// Set only after a full load, so a missing file leaves it false and a later LoadEmo call
        /// tries again.
        /// </summary>
        private static bool bLoaded = false;

        public static void LoadEmo()
        {
            if (bLoaded)
                return;
            string exeName = Assembly.GetExecutingAssembly().Location;
            // Cuts the path at the last backslash, so "C:\app\lib.dll" becomes "C:\app", the
            // assembly's folder.
            exeName = exeName.Substring(0, exeName.LastIndexOf('\\'));
            XmlDocument xmlDoc = new XmlDocument();
            string configPath = exeName + @"\res\emoji.xml";
            if (!File.Exists(configPath))
            {
                // Returns without setting bLoaded, so parsing stays disabled.
                MessageBox.Show("表情库加载失败！");
                return;
            }

            xmlDoc.Load(configPath);
            // Each child of Catalog is read as an element carrying Tag and File attributes.
            XmlNode pNode = xmlDoc.SelectSingleNode("PopoEmoticons/Catalog");
            foreach (XmlNode node in pNode.ChildNodes)
            {
                XmlElement itemNode = (XmlElement)node;
                Emoticon emoticon = new Emoticon();
                emoticon.tag = itemNode.GetAttribute(EMOTICON_EMOTICON_TAG);
                emoticon.file = itemNode.GetAttribute(EMOTICON_EMOTICON_FILE);
                // The image path is the res\emoji folder beside the assembly plus the File
                // attribute, for example "C:\app\res\emoji\" + "smile.png".
                emoticon.path = exeName + @"\res\emoji\";
                emoticon.path += emoticon.file;
                g_emoticon[emoticon.tag] = emoticon;
            }

            bLoaded = true;
        }

        /// <summary>
        /// Appends one BdImage per loaded emoticon in dictionary enumeration order. The collection
        /// is not cleared first, and nothing is added before a load.
        /// </summary>
        public static void GetEmoj(ref ObservableCollection<BdImage> obsc)
        {
            foreach(var val in g_emoticon)
            {
                BdImage img = new BdImage();
                img.imagePath = val.Value.path;
                obsc.Add(img);
            }
        }

        /// <summary>
        /// Walks the text left to right, pairing each '[' with the next ']' after it, and appends
        /// items in text order. For example, with "[smile]" loaded, "hi[smile]!" gives text "hi",
        /// an icon with smile's path, then text "!".
        /// </summary>
        public static void ParseFromReceivedMsg(string msg2Display, ref List<MessageItem> listMsg)
        {
            if (!bLoaded)
            {
                return;
            }

            string head = @"[";
            string tail = @"]";

            int pos = 0;
            int headPos = 0;
            int tailPos = 0;
            int totalLen = msg2Display.Length;

            string emojisz = "";
            string message = "";

            while (pos < totalLen)
            {
                headPos = msg2Display.IndexOf(head, pos);
                if (headPos == -1)
                {
                    message = msg2Display.Substring(pos);
                    MessageItem msgText = new MessageItem();
                    msgText.msgType = EnumType.MessageType.msgText;
                    msgText.msgContent = message;
                    listMsg.Add(msgText);
                    break;
                }

                // Plain text between the previous position and this '[' is emitted first.
                if (headPos > pos)
                {
                    message = msg2Display.Substring(pos, headPos - pos);
                    MessageItem msgText1 = new MessageItem();
                    msgText1.msgType = EnumType.MessageType.msgText;
                    msgText1.msgContent = message;
                    listMsg.Add(msgText1);
                }

                // A '[' with no later ']' is not an emoticon, so the rest of the message, bracket
                // included, becomes one text item.
                tailPos = msg2Display.IndexOf(tail, headPos);
                if (tailPos == -1)
                {
                    message = msg2Display.Substring(headPos);
                    MessageItem msgText2 = new MessageItem();
                    msgText2.msgType = EnumType.MessageType.msgText;
                    msgText2.msgContent = message;
                    listMsg.Add(msgText2);
                    break;
                }

                // The span includes both brackets. _FindEmoji then narrows it to start at its last
                // '[' and puts any prefix in message.
                emojisz = msg2Display.Substring(headPos, tailPos - headPos + 1);
                _FindEmoji(ref emojisz, ref message);
                Emoticon emoticon;
                // The lookup uses the narrowed span, but on a miss the whole original span, prefix
                // included, is emitted as a single text item.
                if (!g_emoticon.TryGetValue(emojisz, out emoticon))
                {
                    MessageItem msgText3 = new MessageItem();
                    msgText3.msgType = EnumType.MessageType.msgText;
                    msgText3.msgContent = msg2Display.Substring(headPos, tailPos - headPos + 1);
                    listMsg.Add(msgText3);
                    pos = tailPos + 1;
                    continue;
                }
                // Text before the last '[' of the span, e.g. "[a" in "[a[b]", comes before the
                // emoticon.
                if (emojisz.Length < tailPos - headPos + 1)
                {
                    MessageItem msgText4 = new MessageItem();
                    msgText4.msgType = EnumType.MessageType.msgText;
                    msgText4.msgContent = message;
                    listMsg.Add(msgText4);
                }
                string path = emoticon.path;
                MessageItem msg = new MessageItem();
                msg.msgType = EnumType.MessageType.msgIcon;
                msg.filePath = path;
                listMsg.Add(msg);
                // Scanning resumes just after the ']', so text following the emoticon is handled
                // by the next pass.
                pos = tailPos + 1;
            }
        }

        //因为是通过wrapPanel控件去显示表情和文本字符的，对于\n换行符后面的字符，无法换行显示
        //所以在这里将换行符作为一个单独的MessageItem放到消息List中
        public static List<MessageItem> FilterNewLine(List<MessageItem> listMsg)
        {
            // Icon items and text items without '\n' are copied through unchanged.
            List<MessageItem> listNewMsg = new List<MessageItem>();
            foreach(var val in listMsg)
            {
                if(val.msgType == EnumType.MessageType.msgIcon)
                {
                    listNewMsg.Add(val);
                    continue;
                }

                int pos = 0;
                int prevPos = 0;
                pos = val.msgContent.IndexOf('\n');
                if (pos == -1)
                {
                    listNewMsg.Add(val);
                    continue;
                }

                // For "a\n\nb" this yields "a", "\n", "\n", "b". Empty pieces are dropped, but
                // every newline is kept as its own item.
                while(pos != -1)
                {
                    string tmpStr = val.msgContent.Substring(prevPos, pos - prevPos);
                    if(tmpStr != "")
                    {
                        MessageItem msg = new MessageItem();
                        msg.msgType = EnumType.MessageType.msgText;
                        msg.msgContent = tmpStr;
                        listNewMsg.Add(msg);
                    }

                    MessageItem msgNewLine = new MessageItem();
                    msgNewLine.msgType = EnumType.MessageType.msgText;
                    msgNewLine.msgContent = "\n";
                    listNewMsg.Add(msgNewLine);

                    prevPos = pos + 1;
                    pos = val.msgContent.IndexOf('\n', prevPos);
                    if(pos == -1)
                    {
                        // After the last newline, any remaining tail is added. A trailing '\n'
                        // leaves an empty tail, which is skipped.
                        tmpStr = val.msgContent.Substring(prevPos);
                        if(tmpStr != "")
                        {
                            MessageItem msg = new MessageItem();
                            msg.msgType = EnumType.MessageType.msgText;
                            msg.msgContent = tmpStr;
                            listNewMsg.Add(msg);
                        }
                    }
                }
            }

            return listNewMsg;
        }

        /// <summary>
        /// Narrows str to the part starting at its last '['. When that '[' is not at the start, the
        /// text before it goes into text, so "[a[b]" leaves str as "[b]" and text as "[a".
        /// Otherwise text keeps its previous value.
        /// </summary>
        private static void _FindEmoji(ref string str, ref string text)
        {
            string head = @"[";
            string emoji;
            int pos = str.LastIndexOf(head);
            if (pos == 0)
                emoji = str;
            else
            {
                text = str.Substring(0, pos);
                emoji = str.Substring(pos);
            }

            str = emoji;
        }

        /// <summary>
        /// Takes the part after the last '/', so "img/smile.png" gives "smile.png". A path with no
        /// '/' is used whole, since -1 + 1 is 0. Returns the first tag whose File attribute equals
        /// that name, or null if none matches.
        /// </summary>
        public static string GetEmoTagFromPath(string path)
        {
            int filePos = path.LastIndexOf("/") + 1;
            string fileName = path.Substring(filePos);
            foreach (var val in g_emoticon)
            {
                if (val.Value.file == fileName)
                {
                    return val.Key;
                }
            }

            return null;
        }

        public static String GetRealPath(String path)
        {
            return null;
        }
    }
}
