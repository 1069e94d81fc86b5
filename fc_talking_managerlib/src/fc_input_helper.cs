/*
 * Turns chat data into rows of two WPF ListViews, one for peer-to-peer sessions and one for every
 * other session type, and turns the rich-text input box into outgoing message bubbles. Incoming
 * and history messages pass through CreateMsgItem and SetMsg, which build either a Message2DSP
 * bubble or a notification string. Image and audio bubbles start as placeholders recorded in
 * dicPhotoBuf, keyed by a MessageItem whose filePath holds the attachment MD5. Download callbacks,
 * marshaled to the UI dispatcher, find that MD5 in the local path and either fill the bubble with
 * the real media or swap in an error image, removing the entry in both cases. SetBaseDir must run
 * before media is resolved, and RegDownLoadCallback must run for downloads not started by
 * DownLoadMedia to reach their bubbles. Lists are trimmed from the top once they pass a configured
 * size, and a more-history button is kept as their first row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using NIM.Session;
using NIM.Messagelog;
using NIM;
using fc_talking_manager_org_datalib;
using fc_talking_manager_user_control;
using NimUtility;

namespace fc_talking_managerlib
{
    public class fc_input_helper
    {

        /// <summary>
        /// Raised by OnQueryNicNameInner with a one-element id list whenever GetOrQueryUserName
        /// runs or the team notification builder raises its own query.
        /// </summary>
        public delegate void OnQueryNicNameDelegate(List<String> Ids);
        public event OnQueryNicNameDelegate OnQueryNicName;
      

        /// <summary>
        /// The input box, its document and its paragraph are taken from the window in the
        /// constructor; _sendParas is replaced by a fresh, detached paragraph after each send.
        /// </summary>
        private RichTextBox _sendRichTextBox;
        private FlowDocument _sendDoc;
        private Paragraph _sendParas;
        /// <summary>
        /// Plain text of the last message built from the input: GenerateMsgFromUserInput resets it,
        /// SetData appends to it and GetMsgToSent returns it, so it only holds the current message
        /// after a GenerateMsgFromUserInput call.
        /// </summary>
        private string _textToSent = "";

        private string _selfId;

        private fc_talking_manager _pWindow;

        Dictionary<Int32, Span> spans = new Dictionary<int, Span>(0);
        List<Paragraph> parasList = new List<Paragraph>(0);

        /// <summary>
        /// Time of the last divider placed by SetTalkingTime; the default value has Year 1, which
        /// SetTalkingTime reads as no divider placed yet.
        /// </summary>
        private DateTime _lastDate = new DateTime();

        /// <summary>
        /// Two buttons are needed because a WPF element can have only one parent, so one button
        /// cannot sit in the P2P list and the team list at the same time.
        /// </summary>
        Button _btMoreHistory = new Button();
        Button _btMoreTeamHistory = new Button();

        /// <summary>
        /// Bubbles still waiting for their image or audio file, keyed by the parsed MessageItem
        /// whose filePath is the attachment MD5; entries are added in SetMsg and removed when
        /// SetDownloadMsg fills the bubble or SetDownLoadFailure gives up on it.
        /// </summary>
        private Dictionary<MessageItem, Message2DSP> dicPhotoBuf = new Dictionary<MessageItem, Message2DSP>();

        private bool _bAddedHistory = false;

        /// <summary>
        /// At most one image preview window is kept; opening a new one closes the previous one
        /// first.
        /// </summary>
        private fc_window_preview windowPre;

        /// <summary>
        /// Session type of the conversation on screen; AddReminder only shows a new-message
        /// reminder for messages of this type.
        /// </summary>
        private NIMSessionType _curSessionType;

        /// <summary>
        /// Timestamp read from the head rows of a list while RemoveExceptionalMsgFromHead trims it;
        /// that method is the only place it is set.
        /// </summary>
        public long _lastTimeStamp = 0;
        /// <summary>
        /// Takes the input controls from the window, styles both more-history buttons alike with
        /// one shared click handler, and forwards nickname queries from the team notification
        /// builder to OnQueryNicName.
        /// </summary>
        public fc_input_helper(String selfId, fc_talking_manager pWindow)
        {
           
            _sendRichTextBox = pWindow.InputTextBox;
            _sendDoc = pWindow.SendDocument;          
            _selfId = selfId;
            _sendParas = pWindow.SendMessageParas;     
            _pWindow = pWindow;

            _btMoreHistory.Style = _pWindow.gWindow.FindResource("TransparentButtonStyle") as Style;
            _btMoreHistory.BorderThickness = new Thickness(0);
            _btMoreHistory.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
            _btMoreHistory.FontSize = 16;
            _btMoreHistory.Content = "更多历史";
            _btMoreHistory.Click += _pWindow.btMoreHistory_Click;


            _btMoreTeamHistory.Style = _pWindow.gWindow.FindResource("TransparentButtonStyle") as Style;
            _btMoreTeamHistory.BorderThickness = new Thickness(0);
            _btMoreTeamHistory.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
            _btMoreTeamHistory.FontSize = 16;
            _btMoreTeamHistory.Content = "更多历史";
            _btMoreTeamHistory.Click += _pWindow.btMoreHistory_Click;
            // The builder is created here so SetSelfID can pass the id on to it.
            _fc_team_notify_builder = new fc_team_notify_builder();
            _fc_team_notify_builder.OnQueryNicName += OnQueryNicNameInner;
        }

        /// <summary>
        /// Local folders for downloaded images and audio; a media file's path is the folder
        /// followed directly by the attachment MD5, so each folder string needs its own trailing
        /// separator.
        /// </summary>
        private String _appImageBaseDir;
        private String _appAudioBaseDir;

        

        /// <summary>
        /// Registers a download callback with the NOS API that routes finished downloads to pending
        /// bubbles in dicPhotoBuf by finding each entry's MD5 inside the returned path.
        /// </summary>
        public void RegDownLoadCallback()
        {
            NIM.Nos.NosAPI.RegDownloadCb((rescode, filePath, callId, resId) =>
             {
                 // With nothing pending there is no bubble to fill, so the callback returns
                 // without touching the UI thread.
                 if (dicPhotoBuf.Count == 0)
                 {
                     return;
                 }
                 // The bubbles and dicPhotoBuf are UI objects, so the matching and filling run on
                 // the application dispatcher through Invoke.
                 Action atc = () =>
                 {
                     try
                     {
                         // On a failed download every pending entry whose MD5 appears in the
                         // returned path gets an explicit DownLoadMedia call with its bubble's
                         // message; this loop does not stop at the first match.
                         if (rescode != (int)ResponseCode.kNIMResSuccess)
                         {
                             foreach (var item_msg in dicPhotoBuf)
                             {
                                 if (filePath.IndexOf(item_msg.Key.filePath) != -1)
                                 {
                                     fc_talking_manager_logger.WriteLog("AutoDownloadMedia  failed resCode:{0}  filePath:{1}........ start to DownLoadMedia*******\n", rescode, filePath);
                                     DownLoadMedia(item_msg.Value._headerImg.nimMsg);
                                 }
                             }
                             return;
                         }
                         // A success code with no file on disk is handled as a failure and
                         // replaced by the error image.
                         if (File.Exists(filePath) == false)
                         {
                             fc_talking_manager_logger.WriteLog("AutoDownloadMedia  failed filePath:{0} not Exist\n", filePath);
                             SetDownLoadFailure(filePath);
                             return;
                         }
                         // Only the first matching entry is handled; CheckDownloadMedia derives
                         // the path again from the message and fills the bubble if the file is
                         // present.
                         foreach (var item_msg in dicPhotoBuf)
                         {
                             if (filePath.IndexOf(item_msg.Key.filePath) != -1)
                             {
                                 CheckDownloadMedia(item_msg.Value._headerImg.nimMsg);
                                 break;
                             }
                         }

                     }
                     catch (Exception ex)
                     {
                         fc_talking_manager_logger.WriteLog("AutoDownloadMedia exception:{0}", ex.Message);
                     }


                 };
                 Application.Current.Dispatcher.Invoke(atc);
             });
        }

        /// <summary>
        /// Finds the first pending entry whose MD5 occurs in filePath, replaces its bubble content
        /// with the LoadErrorImage resource at a fixed length of 120 and drops it from dicPhotoBuf;
        /// with no match nothing changes. The removal inside the foreach is followed at once by
        /// break, so enumeration does not continue after the dictionary changes.
        /// </summary>
        private void SetDownLoadFailure(string filePath)
        {
            foreach (var item_msg in dicPhotoBuf)
            {
                if (filePath.IndexOf(item_msg.Key.filePath) != -1)
                {


                    BitmapImage load_default_image = new BitmapImage(new Uri(GlobalMethod._dicRes["LoadErrorImage"], UriKind.RelativeOrAbsolute));

                    MyImage timg = new MyImage();
                    timg.Source = load_default_image;
                    item_msg.Value.ClearContent();
                    item_msg.Value.RemoveCache();
                    item_msg.Value.SetLength(120);
                    item_msg.Value.AddContent(timg);
                    dicPhotoBuf.Remove(item_msg.Key);
                    break;
                }
            }
        }


        /// <summary>
        /// Changes which sender id counts as the local user here (Sent or Rev bubbles, audio
        /// autoplay and alignment) and in the team notification builder.
        /// </summary>
        public void SetSelfID(String id)
        {
            _selfId = id;
            _fc_team_notify_builder.SetSelfID(id);
        }

        /// <summary>
        /// A null for either folder leaves both unchanged, so the two are only ever set together.
        /// </summary>
        public void SetBaseDir(String imageBase, String audioBase)
        {
            if (imageBase == null || audioBase == null) {
                return;
            }
            _appImageBaseDir = imageBase;
            _appAudioBaseDir = audioBase;
        }

        public void SetCurSessionType(NIMSessionType sType)
        {
            _curSessionType = sType;
        }



        /// <summary>
        /// Shows a locally picked image as an outgoing bubble in the list for sType, adds a time
        /// divider if due, trims the list, queues the bubble in GlobalMethod._SendCache and scrolls
        /// to it. A null or missing path does nothing.
        /// </summary>
        public void AppendPicture(String filePath, String userId, NIMSessionType sType, bool bAppendToEnd = true)
        {
            if (filePath == null || File.Exists(filePath) == false)
            {
                return;
            }
            // The text after the last backslash becomes the display name; with no backslash
            // LastIndexOf gives -1 and the whole path is used.
            string fileName = filePath.Substring(filePath.LastIndexOf("\\")+1);
            List<MessageItem> listMsg = new List<MessageItem>();
            MessageItem item_photo = new MessageItem() { msgType = EnumType.MessageType.image };
            item_photo.filePath = filePath;
            listMsg.Add(item_photo);
           
            Message2DSP item_temp = null;
            BitmapImage bitmapImage = new BitmapImage(new Uri(filePath, UriKind.RelativeOrAbsolute));

            MyImage timg = new MyImage();
            timg.Source = bitmapImage;
            // Images are capped at two thirds of the P2P list width, the same cap used for text
            // bubbles.
            timg.MaxWidth = _pWindow.LVMessageDoc.ActualWidth * 2 / 3;
            timg.Width = bitmapImage.Width;
            timg.Tag = filePath;
            timg.VerticalAlignment = VerticalAlignment.Center;
            timg.Stretch = System.Windows.Media.Stretch.UniformToFill;
            timg.localPath = filePath;
            timg.orgName = fileName;
            timg.PreviewMouseDown += temImg_PreviewMouseDown;
           
            // timg.Width has to be set before this call, because CreateUserInputMsgItem sizes the
            // bubble from the image width, capped, plus 15.
            item_temp = CreateUserInputMsgItem(userId, null, timg);
            item_temp.AddContent(timg);
            item_temp.AddCache();

            // The divider is placed before the bubble is added, so it appears above it.
            SetTalkingTime(System.DateTime.Now, sType);

            ListView targetView = getTargetView(sType);

            int index = targetView.Items.Add(item_temp.getMessageItem());
            RemoveExceptionalMsgFromHead(targetView);


            GlobalMethod._SendCache.Enqueue(item_temp);
            GlobalMethod.ScrollToItem(targetView, targetView.Items[index]);


        }



        /// <summary>
        /// Inserts a 20×20 sticker image at the caret of the input box unless the window's count
        /// for the input has already reached nInputLimit. SetData later reads the image source back
        /// to turn the sticker into its text tag.
        /// </summary>
        public  void inputStickerToSendDoc(string filePath)
        {
            if (_pWindow.CalcTotalCount(_sendRichTextBox.Document) >= _pWindow.nInputLimit)
            {
                return;
            }
            

            Image image = new Image();
            image.Source = new BitmapImage(new Uri(filePath, UriKind.RelativeOrAbsolute));
            image.Width = 20;
            image.Height = 20;

            image.Tag = filePath;
            image.Name = "icon";
            image.Uid = "icon";

            TextPointer textPointer = _sendRichTextBox.CaretPosition;

            // This InlineUIContainer constructor inserts the container into the document at the
            // given TextPointer.
            InlineUIContainer inlineUIContainer = new InlineUIContainer(image, textPointer);
            inlineUIContainer.Name = "icon";

            // Moving the caret past the new container makes consecutive stickers follow one
            // another instead of landing in front of the previous one.
            _sendRichTextBox.CaretPosition = inlineUIContainer.ElementEnd;
            _sendRichTextBox.Focus();
           
        }
        /// <summary>
        /// Returns null for messages that are not shown, a String for team notifications, or a
        /// Message2DSP bubble otherwise; callers branch on the returned type.
        /// </summary>
        private Object CreateMsgItem(NIM.NIMIMMessage msg)
        {
            List<MessageItem> listMsg = new List<MessageItem>();
            listMsg.Clear();
            if (msg.MessageType == NIM.NIMMessageType.kNIMMessageTypeText)
            {
                NIM.NIMTextMessage textMsg = msg as NIM.NIMTextMessage;
                String content = textMsg.TextContent;
                EmoParser.ParseFromReceivedMsg(content, ref listMsg);

                listMsg = EmoParser.FilterNewLine(listMsg);

            }
            else if (msg.MessageType == NIM.NIMMessageType.kNIMMessageTypeImage)
            {
                NIM.NIMImageMessage objMessage = (NIM.NIMImageMessage)msg;
                // The attachment MD5 is stored as filePath so download callbacks can later match
                // the local file, which is named by that MD5, to this item.
                String md5 = objMessage.ImageAttachment.MD5;
                listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.image, filePath = md5 });
            }
            else if (msg.MessageType == NIM.NIMMessageType.kNIMMessageTypeAudio)
            {
                NIM.NIMAudioMessage objMessage = (NIM.NIMAudioMessage)msg;
                String md5 = objMessage.AudioAttachment.MD5;
                listMsg.Add(new MessageItemAudio() { duration = objMessage.AudioAttachment.Duration.ToString(), msgType = EnumType.MessageType.audio, filePath = md5 });
            }
            else if (msg.MessageType == NIM.NIMMessageType.kNIMMessageTypeVedio)
            {
                NIM.NIMVedioMessage objMessage = (NIM.NIMVedioMessage)msg;
                listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.file, msgContent = objMessage.VedioAttachment.MD5 });
                // Video messages are not displayed: the method returns null before any bubble is
                // built.
                return null;
            }
            else if (msg.MessageType == NIM.NIMMessageType.kNIMMessageTypeNotification)
            {
                NIM.NIMTeamNotificationMessage objMessage = (NIM.NIMTeamNotificationMessage)msg;
                List<string> users = new List<string>();
                // The talk id and every id in the notification data are checked for a cached name,
                // and the missing ones are requested before the text is built.
                users.Add(msg.TalkID);
                users.AddRange(objMessage.NotifyMsgData.Data.IdCollection);
                this.QueryNotificationNickNames(users);

                String text = _fc_team_notify_builder.getTeamNotificationText(objMessage, msg.TalkID);
                // When the builder yields no text the notification is dropped.
                if (text != null)
                {
                    return text;
                }
                return null;                           
            }
            else
            {
                return null;
            }

            Message2DSP item_temp = null;

            // Own messages become Sent bubbles with the Sender icon; all others become Rev bubbles
            // with the Receiver icon and a user name.
            if (msg.SenderID == _selfId)
            {
                item_temp = new Message2DSP_Sent();
                item_temp.SetHeadIcon(GlobalMethod._dicRes["Sender"]);
                item_temp.SetNimMsg(msg);
                
            }
            else
            {
                item_temp = new Message2DSP_Rev();
                item_temp.SetHeadIcon(GlobalMethod._dicRes["Receiver"]);
                item_temp.SetNimMsg(msg);
                // Only in team sessions is the header of another user's bubble clickable; the
                // click opens the window's popSendMsg popup for that message.
                if (msg.SessionType == NIMSessionType.kNIMSessionTypeTeam)
                {
                    item_temp._btHeader.Click += new RoutedEventHandler(_btHeader_Click);
                    item_temp._btHeader.Cursor = Cursors.Hand;
                }

                String s = msg.SenderNickname ;
                // An empty nickname falls back to the cached user name, which is empty for an id
                // not known yet; the lookup also raises a nickname query.
                if (s == "") {
                    s = GetOrQueryUserName(msg.SenderID);
                }
                item_temp.SetUserName(s);
            }

            // Copying from the bubble's text box goes through the window's copy handler.
            DataObject.AddCopyingHandler(item_temp._rtb, OnRichTextBoxCopy);

            item_temp.SetTimeStamp(msg.TimeStamp);
            SetMsg(listMsg, ref item_temp, msg, false);
            // Only text bubbles are sized here; image bubbles get their length in SetMsg and audio
            // bubbles once the file arrives.
            if (msg.MessageType == NIMMessageType.kNIMMessageTypeText)
            {
                int length = AdjustMessageLength(listMsg);
                if (-1 == length)
                {
                    return null;
                }
                item_temp.SetLength(length);
            }
            return item_temp;


        }

        /// <summary>
        /// Width for a bubble whose first item is text or an emoticon: the measured width plus 15,
        /// capped at two thirds of the P2P list width without padding. In a list 600 wide, a
        /// measured 300 gives 315 and a measured 500 gives 400. Any other first item gives 0, and a
        /// null list gives -1, which CreateMsgItem treats as a message to drop.
        /// </summary>
        public int AdjustMessageLength(List<MessageItem> listMsg)
        {
            if (listMsg == null) {
                return -1;
            }

            int length = 0;
            if (listMsg[0].msgType == EnumType.MessageType.emo || listMsg[0].msgType == EnumType.MessageType.text)
            {
                int nWidth = GlobalMethod.CheckWidth(listMsg, _pWindow.LVMessageDoc.FontSize, _pWindow.LVMessageDoc.FontFamily.ToString());
                if (nWidth > _pWindow.LVMessageDoc.ActualWidth * 2 / 3)
                {
                    length = (int)_pWindow.LVMessageDoc.ActualWidth * 2 / 3;
                }
                else
                {
                    length = nWidth + 15;
                }
            }

            return length;
        }
        /// <summary>
        /// Forwards copy events to the window so all bubbles share one copy behaviour.
        /// </summary>
        private void OnRichTextBoxCopy(object sender, DataObjectCopyingEventArgs e)
        {
            _pWindow.OnRichTextBoxCopy(sender, e);
           
        }
        /// <summary>
        /// Puts a page of history at the top of the list for sType. The more-history button is
        /// removed first, each shown message is inserted at index 0 with its time label then
        /// inserted at the top as well, and the button goes back on top at the end. Because every
        /// bubble goes to the top, later array elements end up above earlier ones.
        /// </summary>
        public void DisplayMsgFromHistoryLog(NIM.NIMIMMessage[] msgCollection, NIMSessionType sType, bool bSetTime = true, bool bAppendToEnd = true)
        {
 
            ListView targetListView = getTargetView(sType);
            DeleteHistoryButton(targetListView);
 
            // With no messages, or while _allUsersDictionary is still empty, only the button is
            // put back.
            if (null == msgCollection || GlobalMethod._allUsersDictionary.Count == 0)
            {
                 AddMoreHistoryButton(targetListView);
                return;
            }
            List<MessageItem> listMsg = new List<MessageItem>();
            // Row count before inserting; the difference afterwards counts every added row, time
            // labels included.
            int nStart = targetListView.Items.Count;

            foreach (NIMIMMessage item in msgCollection)
            {
                Object objMsg= CreateMsgItem(item);
                if (null != objMsg) {
                    if (objMsg is String) {
                        GlobalMethod.AddTeamNotification(objMsg as String, targetListView, false);
                         // With bAppendToEnd false the time label is inserted at the top of the
                         // list.
                         SetTime(GlobalMethod.StampToDateTime(item.TimeStamp.ToString()), sType, false);  
                    }
                    else {
                        Message2DSP msg = objMsg as Message2DSP;
                        if (targetListView.Items.Count > 0)
                        {
                            targetListView.Items.Insert(0, msg.getMessageItem());

                        }
                        else
                        {
                            targetListView.Items.Add(msg.getMessageItem());

                        }

                        // Own messages whose log status is send-failed get an error tip that
                        // carries the client message id and sends its click to the window's
                        // handler.
                        if (item.SenderID == _selfId && item.MsgLogStatus == NIMMsgLogStatus.NIMMsgLogStatusSendFailed)
                        {
                            msg.SetTargetId(item.TalkID);
                            MyImage resend = (MyImage)msg.AddErrorTip();
                            resend.ClientMsgId = item.ClientMsgID;
                            resend.MouseLeftButtonDown += _pWindow.tempImage_MouseLeftButtonDown;
                            resend.Cursor = Cursors.Hand;

                        }

                        SetTime(GlobalMethod.StampToDateTime(item.TimeStamp.ToString()), sType, false);
                        // History items ask for an explicit download when the media file is not
                        // local yet.
                        CheckAndDownloadMedia(item, true);
                    }
                }
            }
            // When every new row went to the top, indices 0 to nInsert-1 are the new rows and
            // nInsert-1 is the lowest of them, so the view lands where the new page meets the rows
            // that were already shown.
            int nInsert = targetListView.Items.Count - nStart;
            if (nInsert > 0) {
                GlobalMethod.ScrollToItem(targetListView, targetListView.Items[nInsert-1]);
            }            
            AddMoreHistoryButton(targetListView);
        }

        /// <summary>
        /// Only image and audio messages are handled. If the file is already local,
        /// CheckDownloadMedia fills the bubble; otherwise a download starts only when
        /// bNeed2Download is true, which history display passes and received messages do not. Any
        /// exception sets the error image on the entry matched by the message's local path.
        /// </summary>
        private void CheckAndDownloadMedia(NIMIMMessage msg, bool bNeed2Download = false)
        {
            if (msg.MessageType == NIMMessageType.kNIMMessageTypeImage ||
                msg.MessageType == NIMMessageType.kNIMMessageTypeAudio)
            {
                try
                {
                    if (false == CheckDownloadMedia(msg) && bNeed2Download)
                    {
                        DownLoadMedia(msg);
                    }

                }
                catch (Exception ex)
                {
                    fc_talking_manager_logger.WriteLog("CheckAndDownloadMedia in Exception:{0} **********\n", ex.Message);
                    SetDownLoadFailure(GetFullPath(msg));
                }

            }
        }

        /// <summary>
        /// Local path of the message's media: the image or audio base folder followed by the
        /// attachment MD5, and empty for other types.
        /// </summary>
        private String GetFullPath(NIMIMMessage msg) {
            String fullPath = "";
            String fileName = "";
            switch (msg.MessageType)
            {
                case NIMMessageType.kNIMMessageTypeImage:
                    fileName = ((NIMImageMessage)msg).ImageAttachment.MD5;
                    fullPath = _appImageBaseDir + fileName;
                    break;
                case NIMMessageType.kNIMMessageTypeAudio:
                    fileName = ((NIMAudioMessage)msg).AudioAttachment.MD5;
                    fullPath = _appAudioBaseDir + fileName;
                    break;
                default:
                    break;
            }
            return fullPath;
        }

        /// <summary>
        /// Makes sure each id has an entry in _allUsersDictionary, using an empty name as a
        /// placeholder, collects the ids whose name is still empty without duplicates, and asks the
        /// window to look them up. For ids [a, b, a] where only b is named, the window receives
        /// [a]. The window is called even when nothing was collected.
        /// </summary>
        private void QueryNotificationNickNames(List<String> Ids)
        {
            if (Ids.Count == 0)
            {
                return;
            }
            List<String> IdsToQuery = new List<string>();
            foreach (var item in Ids) {
                UserInfo def = new UserInfo();
                def.userName = "";
                UserInfo ret = GlobalMethod._allUsersDictionary.GetOrAdd(item, def);
                if (ret.userName == "" && !IdsToQuery.Contains(item)) {
                    IdsToQuery.Add(item);
                }
                
            }
            _pWindow.GetNicNameByID(IdsToQuery, false);
           
        }

        /// <summary>
        /// The sender is a bubble header ToggleButton whose content is a MyImage; its message is
        /// stored in GlobalMethod._mouseEnteredHeaderMsg before the popup opens anchored to that
        /// header.
        /// </summary>
        private void _btHeader_Click(object sender, RoutedEventArgs e)
        {
            GlobalMethod._mouseEnteredHeaderMsg = ((sender as System.Windows.Controls.Primitives.ToggleButton).Content
                as MyImage).nimMsg;
            _pWindow.popSendMsg.PlacementTarget = sender as System.Windows.Controls.Primitives.ToggleButton;
            _pWindow.popSendMsg.IsOpen = true;
        }

        private fc_team_notify_builder _fc_team_notify_builder;
        /// <summary>
        /// Removes this list's more-history button if present; the P2P list uses _btMoreHistory and
        /// every other list uses _btMoreTeamHistory.
        /// </summary>
        public void DeleteHistoryButton(ListView targetView) {
            Button btn = null;
            if (targetView == _pWindow.LVMessageDoc)
            {
                btn = _btMoreHistory;
            }
            else
            {
                btn = _btMoreTeamHistory;
            }
                       
            if (targetView.Items.Contains(btn))
            {
                targetView.Items.Remove(btn);
            }
           
            _bAddedHistory = false;
        }
        /// <summary>
        /// Puts the list's button at index 0; callers remove it first with DeleteHistoryButton so
        /// it appears only once.
        /// </summary>
        public void AddMoreHistoryButton(ListView targetView)
        {
            Button btn = null;
            if (targetView == _pWindow.LVMessageDoc)
            {
                btn = _btMoreHistory;
            }
            else
            {
                btn = _btMoreTeamHistory;
            }

            if (targetView.Items.Count > 0)
            {
                targetView.Items.Insert(0, btn);
            }
            else
            {
                targetView.Items.Add(btn);
            }

          
            
            _bAddedHistory = true;
        }
        /// <summary>
        /// Audio element that started playing last; when another one starts, this one is stopped,
        /// so only one plays at a time.
        /// </summary>
        private SoundEF _lastPlayedAudio;
        private void OnStartPlayAudio(SoundEF playingObj)
        {
            
            if (_lastPlayedAudio != null && _lastPlayedAudio != playingObj)
            {
                _lastPlayedAudio.StopPlay();
            }
            _lastPlayedAudio = playingObj;
           
        }

        /// <summary>
        /// Replaces the placeholder of a pending entry with the downloaded media at fullPath and
        /// removes the entry from dicPhotoBuf. A null message, a missing file or any exception
        /// leads to SetDownLoadFailure instead. It touches UI elements, and the calls in this class
        /// reach it through the dispatcher.
        /// </summary>
        public void SetDownloadMsg(String fullPath, KeyValuePair<MessageItem, Message2DSP> msgItem, NIMIMMessage msg)
        {
            if (msg == null || File.Exists(fullPath) == false) {
                fc_talking_manager_logger.WriteLog("SetDownloadMsg callback file:{0} talkID:{1} failed! file not exist or msg is null", fullPath, msg != null ? msg.TalkID : null);
                SetDownLoadFailure(fullPath);
                return;
            }
            try
            {
                switch (msg.MessageType)
                {
                    case NIMMessageType.kNIMMessageTypeImage:
                        {
                            String orgName = ((NIMImageMessage)msg).ImageAttachment.DisplayName;
                            String extName = ((NIMImageMessage)msg).ImageAttachment.FileExtension;

                            BitmapImage bitmapImage = new BitmapImage(new Uri(fullPath, UriKind.RelativeOrAbsolute));

                            MyImage timg = new MyImage();
                            timg.Source = bitmapImage;
                            timg.MaxWidth = _pWindow.LVMessageDoc.ActualWidth * 2 / 3;
                            timg.Width = (((NIMImageMessage)msg).ImageAttachment.Width);
                            timg.Stretch = System.Windows.Media.Stretch.UniformToFill;
                            timg.Tag = fullPath;
                            timg.orgName = orgName;
                            timg.localPath = fullPath;
                            timg.PreviewMouseDown += temImg_PreviewMouseDown;

                            // The cache added for the placeholder in SetMsg is removed before the
                            // content is replaced.
                            msgItem.Value.RemoveCache();
                            msgItem.Value.ClearContent();
                            // Bubble length is the attachment width capped at the image's
                            // MaxWidth, plus 15; a 1200-wide image in a list 600 wide gives 400 +
                            // 15 = 415.
                            int width = ((NIMImageMessage)msg).ImageAttachment.Width;
                            if (width > timg.MaxWidth)
                            {
                                width = (int)timg.MaxWidth;
                            }
                        
                            msgItem.Value.SetLength(width + 15);
                            msgItem.Value.AddContent(timg);
                            dicPhotoBuf.Remove(msgItem.Key);
                            break;
                        }
                    case NIMMessageType.kNIMMessageTypeAudio:
                        {
                            // Autoplay is turned off only for other users' messages whose log
                            // status is unread or invalid; own messages and all other statuses
                            // pass true to SoundEF.
                            bool bAutoPlay = true;
                            if (msg.SenderID != _selfId)
                            {
                                if (msg.MsgLogStatus == NIMMsgLogStatus.NIMMsgLogStatusUnRead
                                    || msg.MsgLogStatus == NIMMsgLogStatus.NIMMsgLogStatusInvalid) {
                                    bAutoPlay = false;
                                }
                            }
                            
                            SoundEF sef = new SoundEF(msg.ClientMsgID, bAutoPlay);
                            sef.onStartPlay += OnStartPlayAudio;
                            sef.fullPath = fullPath;

                            // Own voice messages sit on the right and other users' messages on the
                            // left.
                            if (msg.SenderID == _selfId)
                            {
                                sef.hAlignment = HorizontalAlignment.Right;
                                sef.HorizontalAlignment = HorizontalAlignment.Right;
                            }
                            else
                            {
                                sef.hAlignment = HorizontalAlignment.Left;
                                sef.HorizontalAlignment = HorizontalAlignment.Left;
                            }

                            // The (int) cast applies to ActualWidth before the multiply, so a list
                            // 600.7 wide gives 600 * 2 / 3 = 400.
                            int maxLineWith = (int)_pWindow.LVMessageDoc.ActualWidth * 2 / 3;

                            sef.LastingTime = ((NIMAudioMessage)msg).AudioAttachment.Duration;

                            // Width grows linearly with duration and reaches the full line at
                            // 60000 ms, then is clamped to at least 70 and at most the line. With
                            // a 400 line, 15000 ms gives 100, 3000 ms gives 20 and becomes 70, and
                            // 90000 ms gives 600 and becomes 400.
                            int _width = maxLineWith * ((NIMAudioMessage)msg).AudioAttachment.Duration / 60000;

                            if (_width <= 70)
                            {
                                _width = 70;
                            }

                            if (_width > maxLineWith)
                            {
                                _width = maxLineWith;
                            }
                            msgItem.Value.RemoveCache();

                            sef.BorderLength = _width;

                            msgItem.Value.ClearContent();
                            // The bubble is 20 wider than the sound element's border length.
                            msgItem.Value.SetLength(_width + 20);

                            msgItem.Value.AddContent(sef);
                       

                            dicPhotoBuf.Remove(msgItem.Key);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                fc_talking_manager_logger.WriteLog("SetDownloadMsg exception ex:{0} talkID:{1} fullPath:{2}", ex.Message, msg.TalkID,fullPath);
                SetDownLoadFailure(fullPath);
            }
        }

        /// <summary>
        /// Opens a preview for the MyImage inside a ToggleButton and closes any previous preview
        /// first. The window is created and shown at Background priority, after the dispatcher's
        /// higher-priority work, input handling included.
        /// </summary>
        private void _btIMG_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {

                if (windowPre != null)
                {
                    windowPre.Close();
                }
                Action ac = () =>
                {
                    MyImage timg = ((System.Windows.Controls.Primitives.ToggleButton)sender).Content as
                      MyImage;
                   
                    windowPre = new fc_window_preview(timg);
                    windowPre.OnCloseWindow += OnClosePrevWindow;
                    windowPre.Show();
                };
                _pWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, ac);

            }
        }

        /// <summary>
        /// Returns true when the media file is already at its local path and a pending entry's MD5
        /// exactly equals the attachment MD5; that bubble is filled before the method returns.
        /// Other message types give an empty path, so File.Exists is false and the result is false.
        /// </summary>
        private bool CheckDownloadMedia(NIMIMMessage msg)
        {
            String fullPath = "";
            String fileName = "";
            switch (msg.MessageType)
            {
                case NIMMessageType.kNIMMessageTypeImage:
                    fileName = ((NIMImageMessage)msg).ImageAttachment.MD5;
                    fullPath = _appImageBaseDir + fileName;
                    break;
                case NIMMessageType.kNIMMessageTypeAudio:
                    {
                        fileName = ((NIMAudioMessage)msg).AudioAttachment.MD5;
                        fullPath = _appAudioBaseDir + fileName;
                    }
                    break;
                default:
                    break;
            }

            if (File.Exists(fullPath))
            {
                // Exact equality is used here, while the download callbacks look for the MD5
                // inside a full path.
                foreach (var item_msg in dicPhotoBuf)
                {
                    if (fileName == item_msg.Key.filePath)
                    {
                        Action aa = () =>
                        {
                            SetDownloadMsg(fullPath, item_msg, msg);
                           
                        };
                        // Dispatcher.Invoke runs the action synchronously, either inline on the UI
                        // thread or by blocking until the UI thread has run it, so the return
                        // follows the fill.
                        Application.Current.Dispatcher.Invoke(aa);
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Asks the NOS API to download the message's attachment. The completion callback moves to
        /// the UI thread and either sets the error image for the returned path or fills the first
        /// pending entry whose MD5 appears in that path. The progress callback does nothing.
        /// </summary>
        public  void DownLoadMedia(NIMIMMessage msg)
        {
            NIM.Nos.NosAPI.DownloadMedia(msg, (resCode, filePath, callId, resId) =>
            {
                fc_talking_manager_logger.WriteLog("DownloadMedia  resCode:{0}  filePath:{1}  callId:{2}  resId:{3}*******\n", resCode, filePath, callId, resId);
                if (resCode != (int)ResponseCode.kNIMResSuccess)
                {
                    Action aa = () =>
                    {
                        SetDownLoadFailure(filePath);

                    };
                    Application.Current.Dispatcher.Invoke(aa);
                    return;
                }


                Action ac = () =>
                {
                    foreach (var item_msg in dicPhotoBuf)
                    {
                        if (filePath.IndexOf(item_msg.Key.filePath) != -1)
                        {
                            SetDownloadMsg(filePath, item_msg, msg);
                            break;
                        }
                    }
                };


                Application.Current.Dispatcher.Invoke(ac);
            },
                                (pgData) =>
                                {
                                },
                                null);

        }



        private void temImg_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The preview opens only on a double click, a ClickCount of 2 or more.
            if (e.ClickCount < 2) {
                return;
            }

            if (sender != null)
            {
                if (windowPre != null)
                {
                    windowPre.Close();
                }

                MyImage timg = (MyImage)sender;
                
                windowPre = new fc_window_preview(timg);
                windowPre.OnCloseWindow += OnClosePrevWindow;

            }
            // Show is deferred to Background priority on the window's dispatcher.
            Action ac = () =>
            {               
                windowPre.Show();
            };
            _pWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, ac);

        }
        /// <summary>
        /// Called when the preview reports that it is closing; clearing windowPre lets the next
        /// double click create a fresh window.
        /// </summary>
        private void OnClosePrevWindow(fc_window_preview winObj)
        {
            if (windowPre != null)
            {
                windowPre.Close();
                windowPre = null;
            }
        }

        /// <summary>
        /// P2P sessions use LVMessageDoc; every other session type uses LVTeamMessageDoc.
        /// </summary>
        private ListView getTargetView(NIMSessionType sType)
        {
           
            ListView targetListView = null;

            if (sType == NIMSessionType.kNIMSessionTypeP2P)
            {
                targetListView = _pWindow.LVMessageDoc;
            }
            else
            {
                targetListView = _pWindow.LVTeamMessageDoc;
            }

            return targetListView;
        }

        /// <summary>
        /// Shows a live incoming message at the bottom of its list on the UI thread. A notification
        /// always gets a time label first, while a bubble gets one only if SetTalkingTime finds
        /// five minutes have passed. After trimming, the view follows the new row only if it was
        /// scrolled fully to the bottom. If it was more than 5 pixels above the bottom a reminder
        /// is shown instead, and within those 5 pixels nothing happens. Media is checked but not
        /// explicitly downloaded here.
        /// </summary>
        public void DisplayReceivedMsg(NIM.NIMIMMessage msg)
        {
            ListView targetListView = getTargetView(msg.SessionType);
            Action ac = () =>
            {
                Object obj = CreateMsgItem(msg);
                if (obj != null)
                {
                    if (obj is String)
                    {
                        SetTime(GlobalMethod.StampToDateTime(msg.TimeStamp.ToString()), msg.SessionType, true);
                        GlobalMethod.AddTeamNotification(obj as String, targetListView, true);
                       
                    }
                    else
                    {
                        Message2DSP item = obj as Message2DSP;

                        SetTalkingTime(GlobalMethod.StampToDateTime(msg.TimeStamp.ToString()), msg.SessionType);
                        targetListView.Items.Add(item.getMessageItem());
                    }
                    RemoveExceptionalMsgFromHead(targetListView);

                    // The cached scroll viewer is looked up again when it is missing or is not
                    // inside the current target list, as after switching between the P2P and team
                    // lists.
                    if (_scrollerView == null || !targetListView.IsAncestorOf(_scrollerView)) {
                        _scrollerView = GlobalMethod.GetScorollViewer(targetListView);
                    }

                    if (_scrollerView.VerticalOffset < _scrollerView.ScrollableHeight - 5)//且如果scrollbar不再最底部
                    {
                        AddReminder(msg);

                    }
                    else if (_scrollerView.VerticalOffset == _scrollerView.ScrollableHeight)
                    {
                        GlobalMethod.ScrollToItem(targetListView, targetListView.Items[targetListView.Items.Count - 1]);
                    }

                    CheckAndDownloadMedia(msg);
                }
            };
            Application.Current.Dispatcher.Invoke(ac);
        }


        /// <summary>
        /// Fills the bubble from the parsed items in order: text and file items as text, emoticons
        /// as 20×20 images, images as a LoadDefaultImage placeholder, and audio with no content
        /// until its file arrives. Image and audio items call AddCache and are registered in
        /// dicPhotoBuf for the download callbacks; bSend adds one more cache call for outgoing
        /// messages.
        /// </summary>
        private void SetMsg(List<MessageItem> listMsg, ref Message2DSP msg, NIMIMMessage NimMsg, bool bSend = false)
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
                else if (item.msgType == EnumType.MessageType.image)
                {
                   
                    BitmapImage load_default_image = new BitmapImage(new Uri(GlobalMethod._dicRes["LoadDefaultImage"], UriKind.RelativeOrAbsolute));

                    MyImage timg = new MyImage();
                    timg.Source = load_default_image;
                    timg.MaxWidth = _pWindow.LVMessageDoc.ActualWidth * 2 / 3;
                    timg.Stretch = System.Windows.Media.Stretch.Fill;

                    int realWidth = 0;
                    if (NimMsg != null)
                    {
                        realWidth = (NimMsg as NIMImageMessage).ImageAttachment.Width;
                    }
                    else
                    {
                        realWidth = (int)load_default_image.Width;
                    }

                    if (realWidth > timg.MaxWidth)
                    {
                        realWidth = (int)timg.MaxWidth;
                    }

                    // The placeholder keeps the attachment's aspect ratio at the capped width: an
                    // 800×600 image in a list 600 wide gets width 400 and height 600 * 400 / 800 =
                    // 300.
                    timg.Height = (NimMsg as NIMImageMessage).ImageAttachment.Height * realWidth / (NimMsg as NIMImageMessage).ImageAttachment.Width;
                    timg.Width = realWidth;
                    msg.SetLength(realWidth);
                    msg.AddContent(timg);

                    msg.AddCache();
                    dicPhotoBuf.Add(item, msg);
                }
                else if (item.msgType == EnumType.MessageType.audio)
                {
                    msg.AddCache();
                    dicPhotoBuf.Add(item, msg);
                }
                else if (item.msgType == EnumType.MessageType.file)
                {
                    msg.AddContent(item.msgContent);
                }
            }


            if (bSend)
            {
                msg.AddCache();
            }
        }

        /// <summary>
        /// Shows the sender name and a colon, followed by a short preview, in the window's
        /// new-message label, but only for messages of the current session type. Text is cut to its
        /// first 6 characters, so "hello world" becomes "hello ". Images and audio use fixed tags,
        /// and other types add nothing after the colon.
        /// </summary>
        private void AddReminder(NIM.NIMIMMessage msg)
        {
            if (msg.SessionType != _curSessionType)
            {
                return;
            }

            String Reminder = GetOrQueryUserName(msg.SenderID) + ":";
            if (msg.MessageType == NIMMessageType.kNIMMessageTypeText)
            {
                NIM.NIMTextMessage textMsg = msg as NIM.NIMTextMessage;
                if (textMsg.TextContent.Length <= 6)
                {
                    Reminder += textMsg.TextContent;
                }
                else
                {
                    Reminder += textMsg.TextContent.Substring(0, 6);
                }
            }
            else if (msg.MessageType == NIMMessageType.kNIMMessageTypeImage)
            {
                Reminder += "[图片]";
            }
            else if (msg.MessageType == NIMMessageType.kNIMMessageTypeAudio)
            {
                Reminder += "[语音]";
            }

            _pWindow.NewMessageLabel.Content = Reminder;
            _pWindow.gLabel.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Files larger than 3145728 bytes (3 × 1024 × 1024) are compressed into a file next to the
        /// original, named path plus "_temp", and that path is returned; smaller files return null.
        /// </summary>
        public string ChecktoCompress(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Length > 3145728)
            {
                string strOutFilePath = path + "_temp";
                GlobalMethod.CompressImage(path, strOutFilePath);

                return strOutFilePath;
            }

            return null;

        }
        /// <summary>
        /// Adds a centred time label button to the list for sType. It is appended at the end when
        /// bAppendToEnd is true or the list is empty, and inserted at the top otherwise.
        /// </summary>
        public void SetTime(System.DateTime dateTime, NIMSessionType sType, bool bAppendToEnd = true)
        {
            Button time = new Button();

            time.Margin = new Thickness(0, 10, 0, 10);
            time.Content = GlobalMethod.FormateDateTimeToString(dateTime);
            time.Template = _pWindow.gWindow.FindResource("CornerButton") as ControlTemplate;

            time.FontSize = 13;
            time.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f4f4f4"));
            time.HorizontalAlignment = HorizontalAlignment.Center;

            ListView targetListView = getTargetView(sType);
            if (bAppendToEnd || targetListView.Items.Count == 0)
            {
                targetListView.Items.Add(time);
            }
            else
            {
                targetListView.Items.Insert(0, time);
            }


        }

        /// <summary>
        /// Adds a time divider only when at least 5 minutes have passed since the last divider, not
        /// since the last message, and the first call only records the time. With a last divider at
        /// 10:00, a message at 10:04 adds none and keeps 10:00, and one at 10:06 adds a divider and
        /// records 10:06. One _lastDate is shared by both lists.
        /// </summary>
        public void SetTalkingTime(DateTime inputTime, NIMSessionType sType)
        {

            if (_lastDate.Year == 1)
            {
                _lastDate = inputTime;
                return;
            }
            if ((inputTime - _lastDate).TotalMinutes >= 5)
            {
                _lastDate = inputTime;
                SetTime(inputTime, sType, true);
            }

        }


        /// <summary>
        /// Builds an outgoing message from the input document, shows it at the bottom of the list
        /// for sType, queues it in GlobalMethod._SendCache and empties the input. When the input
        /// yields no text the method returns early and leaves the input untouched.
        /// </summary>
        public void GenerateMsgFromUserInput(string targetId, NIMSessionType sType)
        {
            List<MessageItem> listMsg = new List<MessageItem>();

            int blockCount = this._sendDoc.Blocks.Count;
            _textToSent = "";
            if (blockCount >= 1)
            {
                foreach (Block item in _sendDoc.Blocks)
                {
                    Paragraph para_iter = item as Paragraph;
                    if (para_iter != null)
                    {
                        foreach (Inline inline_iter in para_iter.Inlines)
                        {
                            SetData(inline_iter, ref listMsg);
                        }

                        // A newline item goes between paragraphs but not after the last one;
                        // paragraphs "hi" and "there" give the items "hi", "\n" and "there" and
                        // the text "hi\nthere".
                        if (blockCount > 1 && item != _sendDoc.Blocks.LastBlock)
                        {
                            listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.text, msgContent = "\n" });
                            _textToSent += "\n";
                        }
                    }

                }

            }
            else
            {
                // With no blocks, the detached _sendParas left by the last send is read instead.
                foreach (Inline inline_iter in _sendParas.Inlines)
                {

                    SetData(inline_iter, ref listMsg);
                }
            }

            // Stickers count as text here, since SetData appends their tags to _textToSent.
            if (_textToSent.Length == 0) {
                return;
            }

            Message2DSP item_user_input = CreateUserInputMsgItem(targetId, listMsg, null);
            SetMsg(listMsg, ref item_user_input, null, true);
            SetTalkingTime(System.DateTime.Now, sType);
            ListView targetListView = getTargetView(sType);

            targetListView.Items.Add(item_user_input.getMessageItem());
           
            RemoveExceptionalMsgFromHead(targetListView);
            GlobalMethod._SendCache.Enqueue(item_user_input);
           
            // The document ends up with no blocks, while _sendParas is a new empty paragraph
            // outside the document.
            _sendDoc.Blocks.Clear();
            _sendParas = new Paragraph(new Run(""));
            _sendParas.Inlines.Clear();

            _sendDoc.Blocks.Add(_sendParas);
            _sendDoc.Blocks.Clear();
            GlobalMethod.ScrollToItem(targetListView, targetListView.Items[targetListView.Items.Count - 1]);


        }



        /// <summary>
        /// Creates an outgoing bubble with the Sender icon, the current timestamp and the target
        /// id. Its length is the measured text width, or the image width when an image is given,
        /// plus 15, capped at two thirds of the P2P list width plus 15. In a list 600 wide, 100
        /// gives 115 and 500 gives 415.
        /// </summary>
        private Message2DSP CreateUserInputMsgItem(string targetID, List<MessageItem> listMsg = null, Image image2Sent = null)
        {           
                
            Message2DSP item = new Message2DSP_Sent();
            DataObject.AddCopyingHandler(item._rtb, OnRichTextBoxCopy);
            item.SetHeadIcon(GlobalMethod._dicRes["Sender"]);
            int width = 0;
            if (listMsg != null)
            {
                width = GlobalMethod.CheckWidth(listMsg, _pWindow.LVMessageDoc.FontSize, _pWindow.LVMessageDoc.FontFamily.ToString());
            }
            if (image2Sent != null)
            {
                width = (int)image2Sent.Width;
            }

            if (width > _pWindow.LVMessageDoc.ActualWidth * 2 / 3)
            {
                item.SetLength((int)_pWindow.LVMessageDoc.ActualWidth * 2 / 3 + 15);
            }
            else {
                item.SetLength(width + 15);
            }
            long time = DateTimeConvert.ToTimetag(DateTime.Now);
            item.SetTimeStamp(time);
            item.SetTargetId(targetID);
            return item;
        }

        /// <summary>
        /// Once the list holds more than the TotalItems resource, removes ToDeleteItems rows from
        /// the top and puts the more-history button back. Before the removal, _lastTimeStamp takes
        /// the timestamp of the last MyGrid row at an index up to and including ToDeleteItems, and
        /// that index is the first row kept. With 100 and 20, a list of 101 rows drops to 100 when
        /// the button is removed, to 80 after the trim, and ends at 81 with the button.
        /// </summary>
        private void RemoveExceptionalMsgFromHead(ListView targetView)
        {
            if (targetView == null)
            {
                return;
            }
            int nMaxItems = Convert.ToInt32(GlobalMethod._dicRes["TotalItems"]);
            int nToDelete = Convert.ToInt32(GlobalMethod._dicRes["ToDeleteItems"]);
            if (targetView.Items.Count > nMaxItems)
            {
                if (targetView.Items.Count == 0) {
                    return;
                }
               
                DeleteHistoryButton(targetView);
                for (int i = 0; i < targetView.Items.Count; i++)
                {
                    if (targetView.Items[i] is MyGrid)
                    {
                        _lastTimeStamp = (targetView.Items[i] as MyGrid).timeStamp;
                    }
                    if (nToDelete == i)
                    {
                        break;
                    }
                }
                for (int i = 0; i < nToDelete; i++)
                {
                    targetView.Items.RemoveAt(0);
                }
                AddMoreHistoryButton(targetView);

            }
        }

        /// <summary>
        /// Converts one inline of the input into message items and appends its text to _textToSent.
        /// Runs are taken whole, but inside a Span, runs that are null, empty or whitespace are
        /// skipped. Images in an InlineUIContainer become emoticon items with their source path and
        /// add their text tag. Other inline kinds add nothing.
        /// </summary>
        private void SetData(Inline item, ref List<MessageItem> listMsg)
        {
            if (item is Run)
            {
                String text = (item as Run).Text;
                _textToSent += text;
                listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.text, msgContent = text });
            }
            else if (item is InlineUIContainer)
            {
                Image timg = (item as System.Windows.Documents.InlineUIContainer).Child as Image;
                if (timg == null)
                {
                    return;
                }

                _textToSent += EmoParser.GetEmoTagFromPath(timg.Source.ToString());

                listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.emo, filePath = timg.Source.ToString() });
            }
            else if (item is Span)
            {
                foreach (Inline sub_item in (item as Span).Inlines)
                {
                    if (sub_item is Run)
                    {
                        String text = ((Run)sub_item).Text;
                        if (string.IsNullOrWhiteSpace(text) == false)
                        {
                            _textToSent += text;

                            listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.text, msgContent = text });
                        }
                    }
                    else if (sub_item is InlineUIContainer)
                    {
                       
                        Image timg = (sub_item as System.Windows.Documents.InlineUIContainer).Child as Image;
                        if (timg == null)
                        {
                            // A container without an Image stops the rest of this Span from being
                            // read.
                            return;
                        }

                        _textToSent += EmoParser.GetEmoTagFromPath(timg.Source.ToString());
                        listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.emo, filePath = timg.Source.ToString() });
                    }
                }
            }


        }
        public String GetMsgToSent()
        {
            return _textToSent;
        }

        /// <summary>
        /// Wraps one id in a list and raises OnQueryNicName when it has subscribers.
        /// </summary>
        private void OnQueryNicNameInner(String Id)
        {


            if (OnQueryNicName != null)
            {
                List<String> ids = new List<String>();
                ids.Add(Id);
                OnQueryNicName(ids);
            }
        }
        /// <summary>
        /// Raises a nickname query every time, then returns the cached name. An unknown id gets an
        /// empty placeholder entry, so the result is an empty string until that name is filled in.
        /// </summary>
        private String GetOrQueryUserName(String Id) {
            OnQueryNicNameInner(Id);
            UserInfo ex = new UserInfo { userName = "" };
            UserInfo ret = GlobalMethod._allUsersDictionary.GetOrAdd(Id, ex);
            return ret.userName;
        }
        /// <summary>
        /// Scroll viewer of the list that DisplayReceivedMsg used last.
        /// </summary>
        private ScrollViewer _scrollerView;
       
    }
}
