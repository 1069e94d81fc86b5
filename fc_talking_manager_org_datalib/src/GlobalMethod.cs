using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NIM;

namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// State and helpers shared by the chat control, its helpers and the voice bubble.
    /// </summary>
    public static class GlobalMethod
    {
        public static Grid _pMainWindow;
        public static Dictionary<string, string> _dicRes = new Dictionary<string, string>();
        /// <summary>
        /// Bubbles waiting for their send result, in send order.
        /// </summary>
        public static ConcurrentQueue<Message2DSP> _SendCache = new ConcurrentQueue<Message2DSP>();
        /// <summary>
        /// Names of users and teams by id.
        /// </summary>
        public static ConcurrentDictionary<string, UserInfo> _allUsersDictionary = new ConcurrentDictionary<string, UserInfo>();
        public static NIMIMMessage _mouseEnteredHeaderMsg;

        /// <summary>
        /// Points the picture keys at res\&lt;key&gt;.png next to this dll and sets the list limits: a list
        /// holding more than TotalItems rows drops its oldest ToDeleteItems.
        /// </summary>
        public static void LoadAllRes()
        {
            string resDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "res");
            string[] pictures = { "AudioLeft1", "AudioLeft2", "AudioLeft3", "AudioRight1", "AudioRight2", "AudioRight3", "Sender", "Receiver", "LoadDefaultImage", "LoadErrorImage" };
            foreach (string key in pictures)
            {
                _dicRes[key] = Path.Combine(resDir, key + ".png");
            }
            _dicRes["TotalItems"] = "200";
            _dicRes["ToDeleteItems"] = "50";
        }

        public static void ScrollToItem(ListView listView, object item)
        {
            listView.ScrollIntoView(item);
        }

        /// <summary>
        /// The first ScrollViewer in the element's visual tree, or null before it is laid out.
        /// </summary>
        public static ScrollViewer GetScorollViewer(DependencyObject element)
        {
            if (element is ScrollViewer)
            {
                return (ScrollViewer)element;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                ScrollViewer sv = GetScorollViewer(VisualTreeHelper.GetChild(element, i));
                if (sv != null)
                {
                    return sv;
                }
            }
            return null;
        }

        public static string FormateDateTimeToString(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// Local time of a message time stamp (milliseconds since 1970-01-01 UTC).
        /// </summary>
        public static DateTime StampToDateTime(string timeStamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(timeStamp)).LocalDateTime;
        }

        /// <summary>
        /// Fills a bubble from parsed items. Pictures and voice clips are only registered in
        /// dicPhotoBuf; their content is added once the file is there.
        /// </summary>
        public static void SetMsg(List<MessageItem> listMsg, ref Message2DSP msg, ref Dictionary<MessageItem, Message2DSP> dicPhotoBuf, bool bSend)
        {
            msg.SetParsedMsgList(listMsg);
            foreach (MessageItem item in listMsg)
            {
                if (item.msgType == EnumType.MessageType.text)
                {
                    msg.AddContent(item.msgContent);
                }
                else if (item.msgType == EnumType.MessageType.emo)
                {
                    msg.AddContent(new Image() { Name = "icon", Source = new BitmapImage(new Uri(item.filePath, UriKind.RelativeOrAbsolute)), Width = 20, Height = 20, Tag = item.filePath, VerticalAlignment = VerticalAlignment.Center });
                }
                else if (item.msgType == EnumType.MessageType.image || item.msgType == EnumType.MessageType.audio)
                {
                    dicPhotoBuf.Add(item, msg);
                }
            }
            if (bSend)
            {
                msg.AddCache();
            }
        }

        /// <summary>
        /// Width of the widest line in pixels: text measured in the given font, 20 per emoticon,
        /// a new line after each '\n'.
        /// </summary>
        public static int CheckWidth(List<MessageItem> listMsg, double fontSize, string fontFamily)
        {
            Typeface face = new Typeface(fontFamily);
            double line = 0;
            double max = 0;
            foreach (MessageItem item in listMsg)
            {
                if (item.msgType == EnumType.MessageType.emo)
                {
                    line += 20;
                }
                else if (item.msgType == EnumType.MessageType.text)
                {
                    string[] parts = item.msgContent.Split('\n');
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (i > 0)
                        {
                            line = 0;
                        }
                        line += new FormattedText(parts[i], CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face, fontSize, Brushes.Black, 1.0).WidthIncludingTrailingWhitespace;
                        max = Math.Max(max, line);
                    }
                }
                max = Math.Max(max, line);
            }
            return (int)Math.Ceiling(max);
        }

        /// <summary>
        /// Adds a time row to the list, at the end or at the top.
        /// </summary>
        public static void SetTime(FrameworkElement window, ListView listView, DateTime dateTime, bool bAppendToEnd)
        {
            Button time = new Button();
            time.Margin = new Thickness(0, 10, 0, 10);
            time.Content = FormateDateTimeToString(dateTime);
            time.Template = window.FindResource("CornerButton") as ControlTemplate;
            time.FontSize = 13;
            time.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f4f4f4"));
            time.HorizontalAlignment = HorizontalAlignment.Center;
            AddRow(listView, time, bAppendToEnd);
        }

        /// <summary>
        /// Adds a team notification row ("bt_notify", its text wrapped in a TextBlock).
        /// </summary>
        public static void AddTeamNotification(string text, ListView listView, bool bAppendToEnd)
        {
            Button notify = new Button();
            notify.Name = "bt_notify";
            notify.Content = new TextBlock() { Text = text, TextWrapping = TextWrapping.Wrap };
            notify.Template = _pMainWindow.FindResource("CornerButton") as ControlTemplate;
            notify.Margin = new Thickness(0, 5, 0, 5);
            notify.Padding = new Thickness(8, 3, 8, 3);
            notify.FontSize = 13;
            notify.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f4f4f4"));
            notify.HorizontalAlignment = HorizontalAlignment.Center;
            AddRow(listView, notify, bAppendToEnd);
        }

        private static void AddRow(ListView listView, object row, bool bAppendToEnd)
        {
            if (bAppendToEnd || listView.Items.Count == 0)
            {
                listView.Items.Add(row);
            }
            else
            {
                listView.Items.Insert(0, row);
            }
        }

        /// <summary>
        /// Writes the picture again as a JPEG of quality 50, to bring a large picture down in size.
        /// </summary>
        public static void CompressImage(string sFile, string outPath)
        {
            BitmapFrame frame;
            using (FileStream src = File.OpenRead(sFile))
            {
                frame = BitmapFrame.Create(src, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            JpegBitmapEncoder encoder = new JpegBitmapEncoder() { QualityLevel = 50 };
            encoder.Frames.Add(frame);
            using (FileStream dst = File.Create(outPath))
            {
                encoder.Save(dst);
            }
        }
    }
}
