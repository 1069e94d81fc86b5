/*
 * Points an embedded Chromium browser at the learning-statistics page and frees the browser on
 * Dispose. The page address carries the current user's Id and the statistics API base as query
 * parameters. The address is set from the constructor, and a frame-load handler later marks the
 * browser as loaded on the UI dispatcher.
 */
using System.Runtime.CompilerServices;
namespace VeldaRel.Views.Student.LearnStat
{    
    using VeldaRel.Component.QuestionHtml;
    using VeldaRel.Common;
    using VeldaRel.Common.Config;
    using VeldaRel.Common.Const;
    using static VeldaRel.ViewModel.Account.PublicBusiness;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// LearnStatControl.xaml 的交互逻辑
    /// </summary>
    public partial class LearnStatControl : UserControl
    {
        /// <summary>
        /// Set only by Chromium_FrameLoadEnd; while it is true, ConfigChromium leaves the browser
        /// address unchanged.
        /// </summary>
        private bool _loadedBrowser = false;
        public LearnStatControl()
        {
            InitializeComponent();
            ConfigChromium();
        }

        private void ConfigChromium()
        {
            if (!_loadedBrowser)
            {
                string tmpRequestStr = string.Format("{0}?sId={1}&apiUrl={2}", SitePathConst.LearnStatHtml, UserConfigInfos.Instance().Id, RootUrlListModel.LearningStatisticsUrl);
                // Only a trailing slash at the end of the whole string is removed, so an apiUrl
                // value ending in "api/" gives a query ending in "api".
                if (tmpRequestStr.Last() == '/')
                {
                    tmpRequestStr = tmpRequestStr.Substring(0, tmpRequestStr.Length - 1);
                }
                Chromium.Address = tmpRequestStr;
            }
        }

        internal static IEnumerable<string> Words()
        {
            return new string[] { "Zero", "one", "Two", "three", "four" };
        }

        public struct MyStruct
        {
            public int Index;
            public string Word;
        }

        public void Dispose()
        {
            Chromium.Dispose();
        }

        private void Chromium_FrameLoadEnd()
        {
            // The flag is written through the application dispatcher, so the write runs on the UI
            // thread whatever thread raises the frame-load callback.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _loadedBrowser = true;
            }));
        }
    }
}
