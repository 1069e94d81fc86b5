/*
 * Edits one DradarelTextShape in place. Config loads the shape's font, colour, bold, italic and
 * text into the controls, saves these as originals, subscribes to preview updates, puts the shape
 * into edit mode and focuses the text box. After that, each control change is written straight to
 * the shape, and each preview the shape raises replaces the preview image. Going back restores the
 * saved values and raises TextInsert with cancel=true. Completing requires non-blank text and
 * raises TextInsert with the preview image. Both paths then release the shape.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Control;

namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// TextInserterControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextInserterControl
    {
        private DradarelTextShape _shape = null;
        private bool _first;
        /// <summary>
        /// The _source fields keep the shape's values as they were when Config ran, so that going
        /// back can restore them.
        /// </summary>
        private string _sourceText;
        private bool _sourceBold;
        private bool _sourceItalic;
        private DradarelRGB24 _sourceColor;
        private string _sourceFontName;

        /// <summary>
        /// 初始化<see cref="TextInserterControl"/>类的新实例。
        /// </summary>
        public TextInserterControl()
        {
            InitializeComponent();
            FontComboBox.ItemsSource = DradarelFontLibrary.DradarelFontFamilys;
        }

        /// <summary>
        /// 文本输入事件
        /// </summary>
        public event TextInsertEventHandle TextInsert;

        /// <summary>
        /// 当发生<see cref="TextInsert"/>事件时调用。
        /// </summary>
        /// <param name="shape">文本图元</param>
        /// <param name="image">预览图像</param>
        /// <param name="first">是否首次插入</param>
        /// <param name="cancel">是否取消</param>
        protected virtual void OnTextInsert(DradarelTextShape shape, BitmapImage image, bool first, bool cancel)
        {
            var eh = TextInsert;
            if (eh != null) eh(shape, image, first, cancel);
        }

        /// <summary>
        /// Cancel path: restores the five saved values on the shape, reports with a null image and
        /// cancel=true, then detaches. Nothing is raised if no shape is configured.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            if (_shape != null)
            {
                _shape.SetText(_sourceText);
                _shape.SetBold(_sourceBold);
                _shape.SetItalic(_sourceItalic);
                _shape.SetFontName(_sourceFontName);
                _shape.SetColor(_sourceColor);
                OnTextInsert(_shape, null, _first, true);
            }
            Release();
        }

        private void OnComplete(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text is refused with a toast, and the shape stays attached
            // for further editing.
            if (string.IsNullOrWhiteSpace(ContenTextBox.Text))
            {
                Toaster.Toast(this, "文本不能为空");
                return;
            }
            // The latest preview, or null if no preview has arrived since Config cleared it.
            var image = (BitmapImage)PreviewImage.Source;
            OnTextInsert(_shape, image, _first, false);
            Release();
        }

        /// <summary>
        /// Leaves edit mode and unsubscribes. Because _shape is null afterwards, the null-checked
        /// handlers no longer reach the shape.
        /// </summary>
        private void Release()
        {
            if (_shape != null)
            {
                _shape.SetEditMode(false);
                _shape.TextShapePreviewChanged -= _shape_TextShapePreviewChanged;
                _shape = null;
            }
        }

        /// <summary>
        /// 配置要编辑的文本图元
        /// </summary>
        /// <param name="shape">当前编辑的文本图元</param>
        /// <param name="first">是否首次插入</param>
        /// <param name="mode">白板模式</param>
        public void Config(DradarelTextShape shape, bool first, Whiteboard.WhiteboardMode mode)
        {
            if (shape == null)
            {
                return;
            }
            _shape = shape;
            _first = first;
            PreviewImage.Source = null;
            var fontName = _shape.FontName();
            _sourceFontName = fontName;
            // Reset to -1 first, so a font missing from DradarelFontLibrary leaves no selection. The
            // null item this produces is ignored by FontComboBox_OnSelectionChanged.
            FontComboBox.SelectedIndex = -1;
            for (var i = 0; i < DradarelFontLibrary.DradarelFontFamilys.Count(); i++)
            {
                if (fontName == DradarelFontLibrary.DradarelFontFamilys[i].FontName)
                {
                    // Selecting a font here also raises FontComboBox_OnSelectionChanged, which
                    // writes the same font name back to the shape.
                    FontComboBox.SelectedIndex = i;
                    break;
                }
            }

            PenColorSelector.IsAnswerMode = mode == Whiteboard.WhiteboardMode.Answer;

            _shape.TextShapePreviewChanged += _shape_TextShapePreviewChanged;
            var color = _shape.Color();
            _sourceColor = color;
            // Matched on r, g and b only, and the list index is used as the DradarelPenColor value.
            // With no match, the selector keeps its previous colour.
            for (var i = 0; i < SiteConst.PenColors.Count(); i++)
            {
                if (SiteConst.PenColors[i].r == color.r && SiteConst.PenColors[i].g == color.g &&
                    SiteConst.PenColors[i].b == color.b)
                {
                    PenColorSelector.ConfigPenColor((DradarelPenColor)i);
                    break;
                }
            }
            var bold = _shape.Bold();
            // Setting IsChecked fires the Checked or Unchecked handler when the value changes, and
            // that handler writes the same value back to the shape.
            BoldCheckBox.IsChecked = bold;
            _sourceBold = bold;
            var italic = _shape.Italic();
            ItalicCheckBox.IsChecked = italic;
            _sourceItalic = italic;
            var text = _shape.Text();
            // This also raises OnContentTextChanged, which pushes the unchanged text to the shape.
            ContenTextBox.Text = text;
            _sourceText = text;
            _shape.SetEditMode(true);
            // Queued at Background priority, so focusing waits until higher-priority dispatcher
            // work such as layout has run. The caret is then placed after the last character.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                Keyboard.Focus(ContenTextBox);
                ContenTextBox.Select(ContenTextBox.Text.Length, 0);
            }));
        }

        /// <summary>
        /// Each preview from the shape is converted and shown; OnComplete later hands this image to
        /// TextInsert listeners.
        /// </summary>
        private void _shape_TextShapePreviewChanged(ref DradarelImage image)
        {
            var bitmapImage = BitmapImageConverter.DradarelImageToBitmapImage(ref image);
            PreviewImage.Source = bitmapImage;
        }

        private void PenColorSelector_OnSelectColor(DradarelPenColor color)
        {
            if (_shape != null)
            {
                // The colour enum value is used as an index into SiteConst.PenColors, the reverse
                // of the lookup in Config.
                var rgb = SiteConst.PenColors[(int)color];
                _shape.SetColor(rgb);
            }
        }

        private void OnContentTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_shape != null)
            {
                _shape.SetText(ContenTextBox.Text);
            }
        }

        private void BoldCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            _shape.SetBold(true);
        }

        private void FontComboBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var item = FontComboBox.SelectedItem;
            if (item == null)
            {
                return;
            }
            var fontFamily = (DradarelFontFamily)item;
            _shape.SetFontName(fontFamily.FontName);
        }

        private void BoldCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _shape.SetBold(false);
        }

        private void ItalicCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            _shape.SetItalic(true);
        }

        private void ItalicCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _shape.SetItalic(false);
        }
    }
}
