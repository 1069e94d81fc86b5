/*
 * Builds share links for one course and opens them in the browser. Show stores the course guid,
 * content type and name and then displays the popup. Each share handler then combines those stored
 * values into a Weibo, QQ, Renren or Qzone share URL, opens it and hides the popup. The
 * three-argument Show must therefore run before any handler, or the link is built from unset
 * fields.
 */
using System.Web;
using VeldaRel.Bridger;
using VeldaRel.Business;

namespace VeldaRel.Pages.Teacher.MyCourse
{
   /// <summary>
   /// Interaction logic for ShareCoursePop.xaml
   /// </summary>
   public partial class ShareCoursePop
   {
      public ShareCoursePop()
      {
         InitializeComponent();
      }

      private string _guid;
      private DradarelCourseContentType _type;
      private string _name;

      public void Show(string guid, DradarelCourseContentType type, string name)
      {
         _guid = guid;
         _type = type;
         _name = name;
         Show();
      }

      private string GetUrl()
      {
         // The content type goes in as its integer value, so a type whose underlying value is 2
         // gives course_type=2. The whole link is then percent-encoded so that it can sit inside
         // another URL's query string without its ? and & splitting that query.
         var url = string.Format("{0}?course_type={1}&guid={2}", PublicBusiness.RootUrlListModel.AppShareUrl, (int)_type, _guid);
         url = HttpUtility.UrlEncode(url, System.Text.Encoding.UTF8);
         return url;
      }

      private string GetTitle()
      {
         var title = HttpUtility.UrlEncode(_name, System.Text.Encoding.UTF8);
         return title;
      }

      private string GetPic()
      {
         // Encoded like the link so the logo address survives as one query value; only the Qzone
         // handler uses it.
         var pic =
            HttpUtility.UrlEncode("http://wk.school.example/FlipImgs/LOGO.png", System.Text.Encoding.UTF8);
         return pic;
      }

      private void OnShareSina(object sender, System.Windows.RoutedEventArgs e)
      {
         var url = string.Format(
            "http://service.weibo.com/share/share.php?url={0}&title={1}&appkey=YOUR_WEIBO_APP_KEY&searchPic=true",
               GetUrl(), GetTitle());
         VeldaRel.Common.Browser.OpenLink(url);
         Hide();
      }

      private void OnShareQQFriend(object sender, System.Windows.RoutedEventArgs e)
      {
         // The encoded title fills both desc and title through the repeated {1}.
         var url = string.Format(
            "http://connect.qq.com/widget/shareqq/index.html?url={0}&desc={1}&title={1}&pics=",
            GetUrl(), GetTitle());
         VeldaRel.Common.Browser.OpenLink(url);
         Hide();
      }

      private void OnShareRenren(object sender, System.Windows.RoutedEventArgs e)
      {
         // The same encoded link fills both resourceUrl and srcUrl through the repeated {0}.
         var url = string.Format("http://widget.renren.com/dialog/share?resourceUrl={0}&srcUrl={0}&title={1}&pic=&description=",
            GetUrl(), GetTitle());
         VeldaRel.Common.Browser.OpenLink(url);
         Hide();
      }

      private void OnShareQzone(object sender, System.Windows.RoutedEventArgs e)
      {
         var url = string.Format(
            "http://sns.qzone.qq.com/cgi-bin/qzshare/cgi_qzshare_onekey?url={0}&title={1}&pics={2}&summary=",
            GetUrl(), GetTitle(), GetPic());
         VeldaRel.Common.Browser.OpenLink(url);
         Hide();
      }
   }
}
