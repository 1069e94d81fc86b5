using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// obj 为“位置”按钮，位置弹窗以它定位；其他操作为 null。
    /// </summary>
    public delegate void ShapeEditEventHandle(ShapeEditType type, object obj);

    /// <summary>
    /// 选中图形后的编辑栏：按图形类型显示可做的操作，动画只在录课白板上添加。
    /// </summary>
    public partial class ShapeEditBar : UserControl
    {
        public ShapeEditBar()
        {
            InitializeComponent();
        }

        public event ShapeEditEventHandle ShapeEdit;

        protected virtual void OnShapeEdit(ShapeEditType type, object obj)
        {
            // The handler is copied to a local, so one removed between the check and the call
            // cannot make the call hit null.
            ShapeEditEventHandle handle = ShapeEdit;
            if (handle != null) handle(type, obj);
        }

        public void ShowLayout(DradarelSelectedShapeType type, WhiteboardMode mode)
        {
            // Delete is never changed here, so it shows for every type. Animation is offered only
            // on course whiteboards and never for Gif shapes.
            var isImage = type == DradarelSelectedShapeType.Image;
            EditButton.Visibility = ToVisibility(type == DradarelSelectedShapeType.Text);
            PositionButton.Visibility = ToVisibility(isImage);
            CropButton.Visibility = ToVisibility(isImage);
            AddGifButton.Visibility = ToVisibility(type == DradarelSelectedShapeType.Gif);
            AddAnimationButton.Visibility = ToVisibility(mode == WhiteboardMode.Course && type != DradarelSelectedShapeType.Gif);
        }

        private static Visibility ToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnEdit(object sender, RoutedEventArgs e)
        {
            OnShapeEdit(ShapeEditType.Edit, null);
        }

        private void OnPosition(object sender, RoutedEventArgs e)
        {
            // The button itself is passed so the position popup can anchor to it.
            OnShapeEdit(ShapeEditType.Position, sender);
        }

        private void OnCrop(object sender, RoutedEventArgs e)
        {
            OnShapeEdit(ShapeEditType.Crop, null);
        }

        private void OnAddGif(object sender, RoutedEventArgs e)
        {
            OnShapeEdit(ShapeEditType.AddGif, null);
        }

        private void OnAddAnimation(object sender, RoutedEventArgs e)
        {
            OnShapeEdit(ShapeEditType.AddAnimation, null);
        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            OnShapeEdit(ShapeEditType.Delete, null);
        }
    }
}
