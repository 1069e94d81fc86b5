/*
 * Page for editing a whiteboard template made of up to three parts: head, middle and tail, each a
 * page of the template object. Open shows the busy overlay, disables the page and configures the
 * whiteboard control. Binding the template to the whiteboard happens later, in the inited
 * callback, which also reads which parts exist and shows their list entries. The list's three
 * items map to the three page types by position. Selection changes, page-change events and add or
 * delete actions keep the list, the _has flags and the template in step. Saving or going back
 * releases both template managers and raises CompleteTemplate with the saved template or null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.ViewModel.Whiteboard;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Record;
using VeldaRel.Views.Container;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 模板编辑器。
    /// </summary>
    public partial class WhiteboardTemplateBuilder
    {
        /// <summary>
        /// 当前模板。
        /// </summary>
        private DradarelWhiteboardTemplate _template;

        /// <summary>
        /// 是否已创建了片头。
        /// </summary>
        private bool _hasHead;

        /// <summary>
        /// 是否已创建了片中。
        /// </summary>
        private bool _hasMid;

        /// <summary>
        /// 是否已创建了片尾。
        /// </summary>
        private bool _hasTail;

        /// <summary>
        /// 模板片段添加弹出菜单。
        /// </summary>
        private TemplatePartAddPop _templatePartAddPop;

        /// <summary>
        /// 背景图片弹出菜单。
        /// </summary>
        private BackgroundPatternControl _backgroundPatternControl;

        /// <summary>
        /// 图形选择菜单。
        /// </summary>
        private ShapeSelectControl _shapeSelectControl;

        public WhiteboardTemplateBuilder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 返回按钮处理。
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            // The control is uninitialised and the template dropped before CompleteTemplate
            // reports null. Both template managers are released after that.
            whiteboardControl.Uninitialize();
            _template = null;
            OnCompleteTemplate(null);
            App.ReleaseSystemTemplateManager();
            App.ReleaseUserTemplateManager();
        }

        /// <summary>
        /// 打开编辑流程。如果template不为null，则打开；否则，打开新模板进行编辑。
        /// </summary>
        public void Open(DradarelWhiteboardTemplate template)
        {
            try
            {
                // Until WhiteboardControl_OnWhiteboardInited runs, the page stays disabled behind
                // the loading overlay; that callback undoes both.
                LoadingWaiting.Visibility = Visibility.Visible;
                // The head entry starts visible and the others hidden; the inited callback then
                // sets all three from the template's actual pages.
                ShowHeadPart(true);
                ShowMidPart(false);
                ShowTailPart(false);
                IsEnabled = false;

                if (template == null)
                {
                    // A new template gets a head page straight away, so it opens with one part.
                    _template = App.UserTemplateManager().CreateItem(string.Empty);
                    _template.CreatePage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead);
                }
                else
                {
                    _template = template;
                }

                // Config starts the whiteboard setup; _template.Init is called only later, in the
                // inited callback.
                whiteboardControl.Config();
            }
            catch (Exception e)
            {
                // On failure the overlay and the disabled state are undone here, so the page stays
                // usable.
                LogHelper.WriteException(e);
                LoadingWaiting.Visibility = Visibility.Collapsed;
                IsEnabled = true;
                ToastMessage("打开模板出现异常。");
            }
        }

        /// <summary>
        /// 显示或隐藏片头Radio.
        /// </summary>
        private void ShowHeadPart(bool visible)
        {
            // PartListBox items are addressed by position: 0 is head, 1 is middle, 2 is tail.
            // ShowPart casts each one to ListBoxItem, so the list's items must keep that order and
            // type.
            ShowPart(0, visible);
        }

        /// <summary>
        /// 显示或隐藏片中Radio.
        /// </summary>
        private void ShowMidPart(bool visible)
        {
            ShowPart(1, visible);
        }

        /// <summary>
        /// 显示或隐藏片尾Radio.
        /// </summary>
        private void ShowTailPart(bool visible)
        {
            ShowPart(2, visible);
        }

        /// <summary>
        /// 更新片头/片中/片尾等。
        /// </summary>
        /// <param name="index">    0-片头，1-片中，2-片尾。</param>
        private void ShowPart(int index, bool visible)
        {
            ((ListBoxItem)PartListBox.Items[index]).Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 模版保存按钮。
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            // Save and go-back both clear _template, so after either there is nothing to save.
            if (_template == null)
            {
                return;
            }

            // Any image still being edited is ended first, as before every part operation on this
            // page.
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            var ret = _template.Save();
            // Save returns 0 on success; any other code is shown, and the page stays open with the
            // template intact.
            if (ret != 0)
            {
                ToastMessage(string.Format("模板保存失败：{0}", ret));
                return;
            }
            // Only after a successful save is the template appended to the user manager and handed
            // to CompleteTemplate listeners. Then the managers are released and the control torn
            // down.
            App.UserTemplateManager().Append(_template);
            OnCompleteTemplate(_template);
            App.ReleaseSystemTemplateManager();
            App.ReleaseUserTemplateManager();

            whiteboardControl.Uninitialize();
            _template = null;
        }

        /// <summary>
        /// 完成模版事件。
        /// </summary>
        public event CompleteTemplateEventHandle CompleteTemplate;

        protected virtual void OnCompleteTemplate(DradarelWhiteboardTemplate template)
        {
            // Copying the delegate to a local keeps a handler that unsubscribes between the null
            // check and the call from causing a null invocation.
            var handle = CompleteTemplate;
            if (handle != null) handle(template);
        }
        /// <summary>
        /// 模板另存为处理。
        /// </summary>
        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 添加模版部件按钮。
        /// </summary>
        private void OnAddTemplatePart(object sender, RoutedEventArgs e)
        {
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            // The popup is given the current part flags each time it opens.
            TemplatePartAddPop().Show(_hasHead, _hasMid, _hasTail);
        }

        private TemplatePartAddPop TemplatePartAddPop()
        {
            // Built once and reused. StaysOpen false lets it close on an outside click, and it is
            // placed above AddPartButton.
            if (_templatePartAddPop != null) return _templatePartAddPop;
            _templatePartAddPop = new TemplatePartAddPop()
            {
                StaysOpen = false,
                PlacementTarget = AddPartButton,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Top,
                HorizontalOffset = 0
            };
            _templatePartAddPop.AddTemplatePart += _templatePartAddPop_AddTemplatePart;
            return _templatePartAddPop;
        }

        private void _templatePartAddPop_AddTemplatePart(DradarelWhiteboardPageType type)
        {
            // The page is created in the template before the flag and list entry change, so a
            // failed create leaves the UI as it was.
            int ret = _template.CreatePage(type);
            if (ret != 0)
            {
                ToastMessage("创建模板页失败");
                return;
            }

            // Page types other than the three template parts leave the flags unchanged.
            switch (type)
            {
                case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead:
                    _hasHead = true;
                    ShowHeadPart(true);
                    break;
                case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid:
                    _hasMid = true;
                    ShowMidPart(true);
                    break;
                case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail:
                    _hasTail = true;
                    ShowTailPart(true);
                    break;
            }
        }

        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg);
        }

        /// <summary>
        /// 删除模板部件(片头/片中/片尾)。
        /// </summary>
        private void OnDeleteTemplatePart(object sender, RoutedEventArgs e)
        {
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            // The part to delete is the one selected in the list; an index outside 0 to 2,
            // including -1 for no selection, deletes nothing.
            int index = PartListBox.SelectedIndex;
            string msg = string.Empty;
            switch (index)
            {
                case 0:
                    if (_template.DeletePage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead) != 0)
                    {
                        msg = "删除片头失败";
                    }
                    else
                    {
                        _hasHead = false;
                        ShowHeadPart(false);
                    }
                    break;
                case 1:
                    if (_template.DeletePage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid) != 0)
                    {
                        msg = "删除片中失败";
                    }
                    else
                    {
                        _hasMid = false;
                        ShowMidPart(false);
                    }
                    break;
                case 2:
                    if (_template.DeletePage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail) != 0)
                    {
                        msg = "删除片尾失败";
                    }
                    else
                    {
                        _hasTail = false;
                        ShowTailPart(false);
                    }
                    break;
            }

            if (!string.IsNullOrWhiteSpace(msg))
            {
                ToastMessage("删除模板页失败");
            }
        }

        /// <summary>
        /// 选中部件(片头/片中/片尾等）发生改变。
        /// </summary>
        private void PartListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection can change while no template is open, because save and go-back clear
            // _template.
            if (_template == null)
            {
                return;
            }
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            int index = PartListBox.SelectedIndex;
            int ret = 0;
            // List position maps to page type in the same order ShowPart uses; a nonzero return
            // from SwitchPage is reported as a failure.
            switch (index)
            {
                case 0:
                    ret = _template.SwitchPage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead);
                    break;
                case 1:
                    ret = _template.SwitchPage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid);
                    break;
                case 2:
                    ret = _template.SwitchPage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail);
                    break;
            }
            if (ret != 0)
            {
                ToastMessage("切换模板页失败");
            }
        }

        /// <summary>
        /// 背景图形菜单要求修改背景图形。
        /// </summary>
        private void BackgroundPatternControl_OnBackgroundPatternChanged(BackgroundPattern pattern)
        {
            // A null pattern changes nothing, but the menu is closed either way.
            if (pattern != null)
            {
                whiteboardControl.SetBackgroundPattern(pattern);
            }
            HideBackgroundPatternControl();
        }

        /// <summary>
        /// 白板控件通知显示背景图形菜单。
        /// </summary>
        private void WhiteboardControl_OnNotifyBackgrounVisible()
        {
            // The menu is created on demand and initialised every time it is shown.
            ShowBackgroundPatternControl();
            _backgroundPatternControl.Init();
        }

        /// <summary>
        /// 白板控件通知显示图形选择菜单。
        /// </summary>
        private void WhiteboardControl_OnNotifyShapeSelectVisible(WhiteboardInfo info)
        {
            ShowShapeSelectControl();
            _shapeSelectControl.Show(info, WhiteboardMode.Template);
        }

        /// <summary>
        /// 显示背景图形菜单。
        /// </summary>
        private void ShowBackgroundPatternControl()
        {
            // Created and subscribed only while null. HideBackgroundPatternControl removes it,
            // unsubscribes and clears the field, so the next request builds a fresh menu.
            if (_backgroundPatternControl == null)
            {
                _backgroundPatternControl = ViewManager.Instance().Add<BackgroundPatternControl>();
                _backgroundPatternControl.BackgroundPatternChanged += BackgroundPatternControl_OnBackgroundPatternChanged;
            }
        }

        /// <summary>
        /// 隐藏背景图形菜单。
        /// </summary>
        private void HideBackgroundPatternControl()
        {
            if (_backgroundPatternControl != null)
            {
                ViewManager.Instance().Remove(_backgroundPatternControl);
                _backgroundPatternControl.BackgroundPatternChanged -= BackgroundPatternControl_OnBackgroundPatternChanged;
                _backgroundPatternControl = null;
            }
        }

        /// <summary>
        /// 显示图形菜单。
        /// </summary>
        private void ShowShapeSelectControl()
        {
            // Same lifecycle as the background menu: created on demand and discarded by
            // HideShapeSelectControl.
            if (_shapeSelectControl == null)
            {
                _shapeSelectControl = ViewManager.Instance().Add<ShapeSelectControl>();
                _shapeSelectControl.InsertShape += ShapeSelectControl_OnInsertShape;
            }
        }

        /// <summary>
        /// 隐藏图形菜单。
        /// </summary>
        private void HideShapeSelectControl()
        {
            if (_shapeSelectControl != null)
            {
                ViewManager.Instance().Remove(_shapeSelectControl);
                _shapeSelectControl.InsertShape -= ShapeSelectControl_OnInsertShape;
                _shapeSelectControl = null;
            }
        }

        /// <summary>
        /// 图形菜单要求插入元素图形。
        /// </summary>
        private void ShapeSelectControl_OnInsertShape(WhiteboardShape shape)
        {
            // As with the background menu, null inserts nothing but still closes the menu.
            if (shape != null)
            {
                whiteboardControl.InsertShape(shape);
            }
            HideShapeSelectControl();
        }

        /// <summary>
        /// 白板页发生改变。
        /// </summary>
        private int WhiteboardControl_OnWhiteboardPageIndexChanged(int index)
        {
            // The whiteboard's current page type is turned back into a list position. Setting
            // SelectedIndex raises PartListBox_OnSelectionChanged, which calls SwitchPage for that
            // same type.
            if (_template == null) return 0;
            DradarelWhiteboardPageType type = _template.GetCurrentPageType();
            switch (type)
            {
                case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead:
                    PartListBox.SelectedIndex = 0;
                    break;
                case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid:
                    PartListBox.SelectedIndex = 1;
                    break;
                case DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail:
                    PartListBox.SelectedIndex = 2;
                    break;
            }

            return 0;
        }

        /// <summary>
        /// 当前白板控件改变时间处理。
        /// </summary>
        /// <param name="count">白板页总数。</param>
        private int WhiteboardControl_OnWhiteboardPageCountChanged(int count)
        {
            // With three possible parts, three pages leaves nothing to add, and a single page
            // cannot be deleted. For example, a count of 2 enables both buttons.
            AddPartButton.IsEnabled = count < 3;
            DeletePartButton.IsEnabled = count > 1;
            return 0;
        }

        /// <summary>
        /// 白板被创建后的事件处理。
        /// </summary>
        private void WhiteboardControl_OnWhiteboardInited(bool suc, string msg)
        {
            // Runs whether or not creation succeeded, so the overlay set by Open is cleared either
            // way.
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsEnabled = true;

            if (!suc)
            {
                // On failure the control is torn down and _template is not bound to it.
                whiteboardControl.Uninitialize();
                ToastMessage("白板创建失败。" + msg);
                return;
            }

            // Binds the template to the shared directory manager's and this whiteboard's pointers.
            // Only after this are the part flags read from it.
            _template.Init(DradarelWhiteboardDirManager.Instance().Ptr(), whiteboardControl.Whiteboard.Ptr());
            _hasHead = _template.HasPage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateHead);
            _hasMid = _template.HasPage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateMid);
            _hasTail = _template.HasPage(DradarelWhiteboardPageType.DradarelWhiteboardPageTypeTemplateTail);

            // List entries now reflect the template's actual pages, replacing the defaults set in
            // Open.
            ShowHeadPart(_hasHead);
            ShowMidPart(_hasMid);
            ShowTailPart(_hasTail);
            IsEnabled = true;
        }

        /// <summary>
        /// 导出模板。
        /// </summary>
        private void OnExportTemplate(object sender, RoutedEventArgs e)
        {
            // The user picks a path first; an empty path, as from cancelling, returns without
            // touching the template.
            string path = FileFilterDialog.ExportTemplate("导出模板", "模板文件|*.wtl");
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            if ( _template == null )
            {
                return;
            }
            // The template is first saved in place and then written to the chosen path with
            // SaveAs, so exporting also saves pending changes. Each step reports its own nonzero
            // code.
            var ret = _template.Save();
            if (ret != 0)
            {
                ToastMessage(string.Format("模板导出失败，原因保存失败：{0}", ret));
                return;
            }
            ret = _template.SaveAs(path);
            if (ret != 0)
            {
                ToastMessage(string.Format("模板导出失败:{0}。", ret));
                return;
            }
            else
            {
                ToastMessage("模板导出成功。");
            }
    
        }
    }
}
