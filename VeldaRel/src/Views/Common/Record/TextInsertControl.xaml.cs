/*
 * Edits a whiteboard text shape in place. Config puts the shape into edit mode, fills the controls
 * from it and keeps those values as originals. It also subscribes to the shape's preview event, so
 * PreviewImage shows each rendered change. Each control handler writes straight to the shape.
 * OnComplete ends edit mode and raises TextInsert with the preview image and the new position.
 * OnGoback first writes the originals back, then raises TextInsert with cancel set and no image or
 * position. Both finish with Release, which unsubscribes and drops the shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Log;
using VeldaRel.Views.Common.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// Interaction logic for TextInserterControl.xaml
    /// </summary>
    public partial class TextInserterControl
    {
        private DradarelTextShape _shape;
        /// <summary>
        /// Only stored here and handed back unchanged in TextInsert.
        /// </summary>
        private bool _first;
        /// <summary>
        /// Originals read in Config, so OnGoback can write them back.
        /// </summary>
        private string _sourceText;
        private bool _sourceBold;
        private bool _sourceItalic;
        private DradarelRgb24 _sourceColor;
        private string _sourceFontName;
        private int _sourceFontSizeNum;
        private DradarelWhiteboard _board;
        private bool _hadPos;
        public event TextInsertEventHandle TextInsert;
        public TextInserterControl()
        {
            InitializeComponent();
            FontComboBox.ItemsSource = DradarelFontLibrary.DradarelFontFamilys;
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            // _shape is null before a Config that had a shape, and after Release, so the button
            // then only releases.
            if (_shape != null)
            {
                _shape.SetText(_sourceText);
                _shape.SetBold(_sourceBold);
                _shape.SetItalic(_sourceItalic);
                _shape.SetFontName(_sourceFontName);
                _shape.SetFontSizeNum(_sourceFontSizeNum);
                _shape.SetColor(_sourceColor);
                ShapePosition pos;
                // The position is dropped; the cancel event carries null instead.
                _shape.SetEditModeFalse(_board, out pos);
                OnTextInsert(_shape, null, _first, true, null, _hadPos);
            }
            Release();
        }

        private void OnComplete(object sender, RoutedEventArgs e)
        {
            // Blank text is refused and the shape stays in edit mode, so the user can keep
            // editing.
            if (string.IsNullOrWhiteSpace(ContenTextBox.Text))
            {
                Toaster.Toast(this, "文本不能为空", false, 0, 0, PlacementMode.Center, 2000);
                return;
            }
            // Config clears the source, so this is null until the shape has raised a preview.
            var image = (System.Windows.Media.Imaging.BitmapImage)PreviewImage.Source;
            ShapePosition pos;
            _shape.SetEditModeFalse(_board, out pos);
            OnTextInsert(_shape, image, _first, false, pos, _hadPos);
            Release();
        }

        private void Release()
        {
            if (_shape != null)
            {
                // Unsubscribing keeps a released shape from updating the preview of the next one.
                _shape.TextShapePreviewChanged -= _shape_TextShapePreviewChanged;
                _shape = null;
            }
        }

        public void Config(DradarelTextShape shape, bool first, WhiteboardMode mode, DradarelWhiteboard board, ShapePosition pos, bool hadPos)
        {
            if (shape == null)
            {
                return;
            }

            // _shape is set before the controls below are filled, so assigning them can fire their
            // handlers, which write the same values back into the shape.
            _shape = shape;
            _first = first;
            PreviewImage.Source = null;
            _board = board;
            _hadPos = hadPos;
            _shape.SetEditModeTrue(board, pos);

            var fontName = _shape.FontName();
            _sourceFontName = fontName;
            // -1 for a missing font clears the selection; the selection handler ignores a null
            // item.
            FontComboBox.SelectedIndex = GetFontIndex(fontName);
            // Rebuilt for each shape because the list comes from the shape; its order must match
            // the indices GetFontSizeIndexByNum returns.
            FontSizeComboBox.ItemsSource = GetFontSizeInfoList();
            var fontSizeNum = _shape.FontSizeNum();
            _sourceFontSizeNum = fontSizeNum;
            // The index is looked up by number on the shape, so it lines up with the list built
            // just above.
            FontSizeComboBox.SelectedIndex = _shape.GetFontSizeIndexByNum(fontSizeNum);
            // Answer mode is switched on only for the Answer whiteboard mode.
            PenColorSelector.IsAnswerMode = (mode == WhiteboardMode.Answer);
            // Subscribed only here; Release is where it is removed.
            _shape.TextShapePreviewChanged += _shape_TextShapePreviewChanged;
            ConfigPenColor();
            var bold = _shape.Bold();
            BoldCheckBox.IsChecked = bold;
            _sourceBold = bold;
            var italic = _shape.Italic();
            ItalicCheckBox.IsChecked = italic;
            _sourceItalic = italic;
            var text = _shape.Text();
            ContenTextBox.Text = text;
            _sourceText = text;
            
            FocusHelper.FocusLast(ContenTextBox, Dispatcher);
        }

        /// <summary>
        /// Linear search by exact name; returns -1 when the font is not in DradarelFontFamilys.
        /// </summary>
        private int GetFontIndex(string fontName)
        {
            for (var i = 0; i < DradarelFontLibrary.DradarelFontFamilys.Count(); i++)
            {
                if (fontName == DradarelFontLibrary.DradarelFontFamilys[i].FontName)
                {
                    return i;
                }
            }
            return -1;
        }

        private List<DradarelFontSizeInfo> GetFontSizeInfoList()
        {
            var count = _shape.GetFontSizeCount();
            var list = new List<DradarelFontSizeInfo>();
            for (var i = 0; i < count; i++)
            {
                var name = _shape.GetFontSizeNameByIndex(i);
                var num = _shape.GetFontSizeNumByIndex(i);
                list.Add(new DradarelFontSizeInfo { Name = name, Num = num });
            }
            return list;
        }

        private void ConfigPenColor()
        {
            var color = _shape.Color();
            _sourceColor = color;
            // When no colour matches, the selector stays as it was.
            for (var i = 0; i < SiteConst.PenColors.Count(); i++)
            {
                if (SiteConst.PenColors[i].r == color.r &&
                   SiteConst.PenColors[i].g == color.g &&
                   SiteConst.PenColors[i].b == color.b)
                {
                    // Casting the index to DradarelPenColor relies on PenColors being in the same order
                    // as the enum values. PenColorSelector_OnSelectColor relies on the reverse
                    // mapping.
                    PenColorSelector.ConfigPenColor((DradarelPenColor)i);
                    return;
                }
            }
        }

        private void _shape_TextShapePreviewChanged(ref DradarelImage image)
        {
            // Each preview the shape raises replaces the image that OnComplete later passes on.
            var bitmapImage = BitmapImageConvertFunc.DradarelImageToBitmapImage(image);
            PreviewImage.Source = bitmapImage;
        }

        private void PenColorSelector_OnSelectColor(DradarelPenColor color)
        {
            if (_shape == null)
            {
                return;
            }
            var win32Color = SiteConst.PenColors[(int)color];
            _shape.SetColor(win32Color);
        }

        private void OnContentTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_shape == null)
            {
                return;
            }

            // Each edit of the box is pushed to the shape right away.
            _shape.SetText(ContenTextBox.Text);
        }

        protected virtual void OnTextInsert(DradarelTextShape shape, System.Windows.Media.Imaging.BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave a
            // null handler.
            TextInsertEventHandle handle = TextInsert;
            if (handle != null) handle(shape, image, first, cancel, pos, hadPos);
        }

        private void BoldCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            _shape.SetBold(true);
        }

        private void FontComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = FontComboBox.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }

            var fontFamily = (DradarelFontFamily)selectedItem;
            _shape.SetFontName(fontFamily.FontName);
        }

        private void FontSizeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = FontSizeComboBox.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }

            var fontSize = (DradarelFontSizeInfo)selectedItem;
            _shape.SetFontSizeNum(fontSize.Num);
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
