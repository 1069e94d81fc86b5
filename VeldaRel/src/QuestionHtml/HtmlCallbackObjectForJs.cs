/*
 * Takes string calls and turns them into work on the WPF UI thread. That work is either showing a
 * message box or raising events for moving to the previous or next question and for inserting a
 * photo or a chosen picture into a named layer. Every method queues its work with BeginInvoke and
 * returns at once, so subscribers run later on the dispatcher.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace VeldaRel.QuestionHtml
{
   public class HtmlCallbackObjectForJs
    {
        public void showMessage(string msg)
        {
            // BeginInvoke does not wait, so showMessage returns before the box appears; the box is
            // owned by the application's main window.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(Application.Current.MainWindow, msg);
            }));
        }

    }

    public class QuestionHtmlCallbackObjectForJs
    {
      
        /// <summary>
        /// Tells an InsertFile subscriber which insert method fired: takePicture sends Photo,
        /// choosePicture sends SelectPic.
        /// </summary>
        public enum InsertFileType
        {
            Photo = 0,
            SelectPic=1
        }
        public delegate void InsertFileEventHandle(InsertFileType type,string layername);
        public event InsertFileEventHandle InsertFile;

        public delegate void TurnLeftEventHandle(string msg);
        public event TurnLeftEventHandle TurnLeft;
        public void lastQuestion(string msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // If no handler is attached when the queued action runs, the null-conditional call
                // does nothing.
                TurnLeft?.Invoke(msg);
            }));
        }

        public delegate void TurnRightEventHandle(string msg);
        public event TurnRightEventHandle TurnRight;
        public void nextQuestion(string msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                TurnRight?.Invoke(msg);
            }));
        }

       
  
        public void takePicture(string layername)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                InsertFile?.Invoke(InsertFileType.Photo, layername);
            }));
        }

        public void choosePicture(string layername)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                InsertFile?.Invoke(InsertFileType.SelectPic, layername);
            }));
        }


    }
}
