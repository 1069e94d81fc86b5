/*
 * Exposes a COM-visible object whose Say method shows the given text in an information message box
 * owned by the main window.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace VeldaRel.QuestionHtml
{
    [ComVisible(true)]
    public class HtmlScriptObject
    {
        public HtmlScriptObject()
        {

        }

        public void Say(string msg)
        {

            MessageBox.Show(Application.Current.MainWindow, msg, "来自服务器的消息", MessageBoxButton.OK, MessageBoxImage.Information);
        }

    }
}
