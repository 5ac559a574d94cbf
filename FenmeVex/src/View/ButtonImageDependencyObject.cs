/*
 * Attached properties that switch a ContentControl's content between a normal image and a hover
 * image. Setting either property hooks MouseEnter and MouseLeave, and every property change or
 * mouse transition rebuilds the content as a new Image. While hovering, the normal image is still
 * shown if HoverImage is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FenmeVex.View
{
    /// <summary>
    /// 按钮图片附加属性：平时显示NormalImage，鼠标悬停时显示HoverImage
    /// </summary>
    public class ButtonImageDependencyObject : DependencyObject
    {
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.RegisterAttached("NormalImage", typeof(ImageSource), typeof(ButtonImageDependencyObject), new PropertyMetadata(null, OnImageChanged));

        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.RegisterAttached("HoverImage", typeof(ImageSource), typeof(ButtonImageDependencyObject), new PropertyMetadata(null, OnImageChanged));

        public static ImageSource GetNormalImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(NormalImageProperty);
        }

        public static void SetNormalImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(NormalImageProperty, value);
        }

        public static ImageSource GetHoverImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(HoverImageProperty);
        }

        public static void SetHoverImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(HoverImageProperty, value);
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only ContentControl targets are handled; on any other element the value is stored
            // but has no visible effect.
            ContentControl button = d as ContentControl;
            if (button == null)
            {
                return;
            }
            // Removing each handler before adding it keeps one handler per event, even though this
            // runs on every change of either property.
            button.MouseEnter -= Button_MouseChanged;
            button.MouseEnter += Button_MouseChanged;
            button.MouseLeave -= Button_MouseChanged;
            button.MouseLeave += Button_MouseChanged;
            UpdateImage(button);
        }

        private static void Button_MouseChanged(object sender, MouseEventArgs e)
        {
            UpdateImage((ContentControl)sender);
        }

        private static void UpdateImage(ContentControl button)
        {
            ImageSource source = GetNormalImage(button);
            if (button.IsMouseOver && GetHoverImage(button) != null)
            {
                source = GetHoverImage(button);
            }
            // Content is replaced with a new Image each time, so any earlier content of the
            // control is discarded.
            button.Content = new Image { Source = source };
        }
    }
}
