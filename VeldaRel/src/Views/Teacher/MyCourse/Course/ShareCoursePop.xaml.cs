/*
 * Popup that shares one course item to social sites in the browser. The caller passes the guid,
 * content type and name through Show(guid, type, name), which stores them and then displays the
 * popup. Each button handler builds a share page address for one service, opens it with
 * Browser.OpenLink and hides the popup. The shared link, the title and the picture address are
 * each URL-encoded so they can be nested as query values inside the service's own address.
 */
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using static VeldaRel.ViewModel.Account.PublicBusiness;
using System.Text;
using System.Web;
using System.Windows;

namespace VeldaRel.Views.Teacher.MyCourse.Course
{
    /// <summary>
    /// ShareCoursePop.xaml 的交互逻辑
    /// </summary>
    public partial class ShareCoursePop : PopUserControl
    {
        /// <summary>
        /// 生成文件的guid
        /// </summary>
        private string _guid;

        /// <summary>
        /// 分享的类型
        /// </summary>
        private DradarelCourseContentType _type;

        /// <summary>
        /// 课程的名字
        /// </summary>
        private string _name;

        public ShareCoursePop()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This overload must be used instead of the plain Show so that GetUrl and GetTitle read
        /// set fields; the last call's values are kept until the next one.
        /// </summary>
        public void Show(string guid, DradarelCourseContentType type,string name)
        {
            _guid = guid;
            _type = type;
            _name = name;
            Show();
        }

        private string GetUrl()
        {
            // The type is written as its integer value. For example, type 2 with guid "ab" gives
            // AppShareUrl + "?course_type=2&guid=ab".
            string url = string.Format("{0}?course_type={1}&guid={2}", RootUrlListModel.AppShareUrl, (int)_type, _guid);
            // The whole link is encoded, so its "?", "=" and "&" become %-escapes and stay one
            // value in the outer query string instead of being split into extra parameters.
            url = System.Web.HttpUtility.UrlEncode(url, Encoding.UTF8);
            return url;
        }

        private string GetTitle()
        {
            return System.Web.HttpUtility.UrlEncode(_name, Encoding.UTF8);
        }

        private string GetPic()
        {
            return System.Web.HttpUtility.UrlEncode("http://wk.example/FlipImgs/LOGO.png", Encoding.UTF8);
        }

        private void OnShareSina(object sender, RoutedEventArgs e)
        {
            string shareUrl = string.Format("http://service.weibo.com/share/share.php?url={0}&title={1}&appkey=YOUR_WEIBO_APP_KEY&searchPic=true", GetUrl(),GetTitle());
            Browser.OpenLink(shareUrl);
            Hide();
        }

        private void OnShareQQFriend(object sender, RoutedEventArgs e)
        {
            // The encoded name fills both desc and title, because {1} appears twice.
            string shareUrl = string.Format("http://connect.qq.com/widget/shareqq/index.html?url={0}&desc={1}&title={1}&pics=", GetUrl(),GetTitle());
            Browser.OpenLink(shareUrl);
            Hide();
        }

        private void OnShareRenren(object sender, RoutedEventArgs e)
        {
            // The same encoded link is passed as both resourceUrl and srcUrl.
            string shareUrl = string.Format("http://widget.renren.com/dialog/share?resourceUrl={0}&srcUrl={0}&title={1}&pic=&description=", GetUrl(),GetTitle());
            Browser.OpenLink(shareUrl);
            Hide();
        }

        private void OnShareQzone(object sender, RoutedEventArgs e)
        {
            // Only this service is also given the encoded logo address as its picture.
            string shareUrl = string.Format("http://sns.qzone.qq.com/cgi-bin/qzshare/cgi_qzshare_onekey?url={0}&title={1}&pics={2}&summary=", GetUrl(),GetTitle(),GetPic());
            Browser.OpenLink(shareUrl);
            Hide();
        }
    }
}
