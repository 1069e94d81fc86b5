using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NIM;

namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// A chat bubble: head picture, sender name and the content in a read-only RichTextBox, laid
    /// out in one MyGrid row named "g_message". Text and emoticons (images named "icon") make up
    /// the text; pictures and voice clips added as content are also listed by GetUIList.
    /// </summary>
    public class Message2DSP
    {
        public RichTextBox _rtb;
        public ToggleButton _btHeader;
        public MyImage _headerImg;

        protected MyGrid _row = new MyGrid();
        protected StackPanel _body = new StackPanel();
        protected TextBlock _tbName = new TextBlock();
        protected Border _bubble = new Border();
        private StackPanel _line = new StackPanel() { Orientation = Orientation.Horizontal };
        private Paragraph _para = new Paragraph();
        private List<UIElement> _listUI = new List<UIElement>();
        private MyImage _errorTip;
        private string _targetId = "";

        public Message2DSP()
        {
            _row.Name = "g_message";
            _row._msgItem = this;
            _row.Margin = new Thickness(5);
            _row.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            _row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            _row.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            _headerImg = new MyImage() { Width = 36, Height = 36 };
            _btHeader = new ToggleButton() { Content = _headerImg, Background = Brushes.Transparent, BorderThickness = new Thickness(0), VerticalAlignment = VerticalAlignment.Top };

            // IsDocumentEnabled lets pictures and voice buttons inside the document take the mouse.
            _rtb = new RichTextBox() { IsReadOnly = true, IsDocumentEnabled = true, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            _rtb.Document = new FlowDocument(_para) { PagePadding = new Thickness(0) };
            _bubble.CornerRadius = new CornerRadius(4);
            _bubble.Padding = new Thickness(4, 3, 4, 3);
            _bubble.Child = _rtb;

            _line.Children.Add(_bubble);
            _body.Margin = new Thickness(8, 0, 8, 0);
            _body.Children.Add(_tbName);
            _body.Children.Add(_line);
            Grid.SetColumn(_body, 1);

            _row.Children.Add(_btHeader);
            _row.Children.Add(_body);
        }

        public object getMessageItem()
        {
            return _row;
        }

        /// <summary>
        /// Bubble width. Zero or less, as measured for rows that are not text, keeps the width.
        /// </summary>
        public void SetLength(int length)
        {
            if (length <= 0)
            {
                return;
            }
            _bubble.Width = length;
        }

        public void AddContent(string text)
        {
            _para.Inlines.Add(new Run(text));
        }

        public void AddContent(UIElement element)
        {
            _para.Inlines.Add(new InlineUIContainer(element));
            FrameworkElement fe = element as FrameworkElement;
            if (fe == null || fe.Name != "icon")
            {
                _listUI.Add(element);
            }
        }

        public void ClearContent()
        {
            _para.Inlines.Clear();
            _listUI.Clear();
        }

        /// <summary>
        /// Dims the bubble while its send result or its picture/voice download is pending.
        /// </summary>
        public void AddCache()
        {
            _bubble.Opacity = 0.5;
        }

        public void RemoveCache()
        {
            _bubble.Opacity = 1.0;
        }

        public void SetHeadIcon(string uri)
        {
            _headerImg.Source = new BitmapImage(new Uri(uri, UriKind.RelativeOrAbsolute));
        }

        public void SetUserName(string name)
        {
            _tbName.Text = name;
        }

        public void SetNimMsg(NIMIMMessage msg)
        {
            _headerImg.nimMsg = msg;
        }

        public void SetParsedMsgList(List<MessageItem> listMsg)
        {
            _row._listMsg = listMsg;
        }

        public void SetTimeStamp(long timeStamp)
        {
            _row.timeStamp = timeStamp;
        }

        public void SetTargetId(string id)
        {
            _targetId = id;
        }

        public string GetTargetId()
        {
            return _targetId;
        }

        /// <summary>
        /// The text to send again: the stored message's text, or for a bubble built from the input
        /// box its parsed items, emoticons turned back into their tags.
        /// </summary>
        public string GetTextMsg()
        {
            NIMTextMessage sent = _headerImg.nimMsg as NIMTextMessage;
            if (sent != null)
            {
                return sent.TextContent;
            }
            StringBuilder text = new StringBuilder();
            if (_row._listMsg != null)
            {
                foreach (MessageItem item in _row._listMsg)
                {
                    text.Append(item.msgType == EnumType.MessageType.emo ? EmoParser.GetEmoTagFromPath(item.filePath) : item.msgContent);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Pictures and voice clips of the bubble; empty for text.
        /// </summary>
        public List<UIElement> GetUIList()
        {
            return _listUI;
        }

        /// <summary>
        /// Shows the failed-send tip beside the bubble. The same tip is shown again after a
        /// failed retry, so it keeps its ClientMsgId and click handler.
        /// </summary>
        public object AddErrorTip()
        {
            if (_errorTip == null)
            {
                _errorTip = new MyImage()
                {
                    msgItem = this,
                    Width = 16,
                    Height = 16,
                    Margin = new Thickness(0, 0, 5, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Source = new BitmapImage(new Uri(GlobalMethod._dicRes["LoadErrorImage"], UriKind.RelativeOrAbsolute))
                };
            }
            if (!_line.Children.Contains(_errorTip))
            {
                _line.Children.Insert(0, _errorTip);
            }
            return _errorTip;
        }

        public void RemoveErrorTip()
        {
            _line.Children.Remove(_errorTip);
        }
    }
}
