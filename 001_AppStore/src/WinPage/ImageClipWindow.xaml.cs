/*
 * Crops a square from a picture for use as a head image. The picture is fitted into a 320-unit
 * zone, the user drags the square box and resizes it with the wheel, and the box is always kept
 * inside the shown picture. On confirm, the box is mapped back to picture pixels, drawn at
 * 200×200, saved as a PNG, and the path goes to the owner window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AppStore.Utils;

namespace AppStore.WinPage
{
    /// <summary>
    /// ImageClipWindow.xaml 的交互逻辑: crops a square from the picture at ImageUrl, saves it as a
    /// 200x200 PNG under Files.FILE_IMG_DIR_PATH and gives the path to its owner's
    /// HeadImageCreated (UserInfoWindow or UserSetWindow), which uploads it.
    /// </summary>
    public partial class ImageClipWindow : Window
    {
        /// <summary>
        /// Side of the square crop zone, in WPF units.
        /// </summary>
        private const double ZoneSize = 320;

        /// <summary>
        /// Side of the saved head image, in pixels.
        /// </summary>
        private const int HeadSize = 200;

        private BitmapSource Picture;

        /// <summary>
        /// Display size of one picture pixel: the picture is fitted whole into the square zone.
        /// </summary>
        private double Scale;

        private Point DragStart;

        public string ImageUrl { get; set; }

        public ImageClipWindow()
        {
            InitializeComponent();
            if (PubDef.THESET == 1)
            {
                Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded whole, so the file is not held open while the window shows.
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(ImageUrl, UriKind.Absolute);
                image.EndInit();
                Picture = image;
            }
            catch
            {
                MessageUtils.ShowToast("图片无法打开，请选择其他图片", true);
                Close();
                return;
            }
            // For example, a 1280×640 picture gives min(0.25, 0.5) = 0.25. It is shown at 320×160,
            // offset 80 from the top, and the box starts at 160.
            Scale = Math.Min(ZoneSize / Picture.PixelWidth, ZoneSize / Picture.PixelHeight);
            ClipImage.Source = Picture;
            ClipImage.Width = Picture.PixelWidth * Scale;
            ClipImage.Height = Picture.PixelHeight * Scale;
            Canvas.SetLeft(ClipImage, (ZoneSize - ClipImage.Width) / 2);
            Canvas.SetTop(ClipImage, (ZoneSize - ClipImage.Height) / 2);
            double side = Math.Min(ClipImage.Width, ClipImage.Height);
            ClipBox.Width = side;
            ClipBox.Height = side;
            MoveBox((ZoneSize - side) / 2, (ZoneSize - side) / 2);
        }

        /// <summary>
        /// Places the box at (left, top), kept inside the shown picture.
        /// </summary>
        private void MoveBox(double left, double top)
        {
            double imageLeft = Canvas.GetLeft(ClipImage);
            double imageTop = Canvas.GetTop(ClipImage);
            // Clamps the box to the picture's bounds. For example, with the picture at 0..320 and
            // a box of 160, a left of 200 becomes 160.
            left = Math.Max(imageLeft, Math.Min(left, imageLeft + ClipImage.Width - ClipBox.Width));
            top = Math.Max(imageTop, Math.Min(top, imageTop + ClipImage.Height - ClipBox.Height));
            Canvas.SetLeft(ClipBox, left);
            Canvas.SetTop(ClipBox, top);
        }

        private void ClipBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragStart = e.GetPosition(ClipZone);
            // Capturing the mouse keeps the drag going when the pointer leaves the box.
            ClipBox.CaptureMouse();
        }

        private void ClipBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (!ClipBox.IsMouseCaptured)
            {
                return;
            }
            Point now = e.GetPosition(ClipZone);
            // Moves the box by the pointer's change since the last event. The clamp can absorb
            // part of a move.
            MoveBox(Canvas.GetLeft(ClipBox) + now.X - DragStart.X, Canvas.GetTop(ClipBox) + now.Y - DragStart.Y);
            DragStart = now;
        }

        private void ClipBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClipBox.ReleaseMouseCapture();
        }

        private void ClipZone_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Picture == null)
            {
                return;
            }
            // The box grows or shrinks about its centre, between 40 and the shorter picture side.
            double side = Math.Max(40, Math.Min(ClipBox.Width + e.Delta / 12.0, Math.Min(ClipImage.Width, ClipImage.Height)));
            double centerX = Canvas.GetLeft(ClipBox) + ClipBox.Width / 2;
            double centerY = Canvas.GetTop(ClipBox) + ClipBox.Height / 2;
            ClipBox.Width = side;
            ClipBox.Height = side;
            MoveBox(centerX - side / 2, centerY - side / 2);
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Picture == null)
            {
                return;
            }
            // The box, from zone units back to picture pixels.
            int x = (int)Math.Round((Canvas.GetLeft(ClipBox) - Canvas.GetLeft(ClipImage)) / Scale);
            int y = (int)Math.Round((Canvas.GetTop(ClipBox) - Canvas.GetTop(ClipImage)) / Scale);
            int side = (int)Math.Round(ClipBox.Width / Scale);
            // Rounding can push the square just past the picture, so x, y and the side are clamped
            // to the pixel bounds.
            x = Math.Max(0, Math.Min(x, Picture.PixelWidth - 1));
            y = Math.Max(0, Math.Min(y, Picture.PixelHeight - 1));
            side = Math.Max(1, Math.Min(side, Math.Min(Picture.PixelWidth - x, Picture.PixelHeight - y)));
            // The square, drawn at HeadSize on a canvas of its own, is saved by Files.CreatePNG.
            Canvas head = new Canvas { Width = HeadSize, Height = HeadSize };
            head.Children.Add(new Image { Source = new CroppedBitmap(Picture, new Int32Rect(x, y, side, side)), Width = HeadSize, Height = HeadSize, Stretch = System.Windows.Media.Stretch.Fill });
            // The canvas is not shown in any window, so it is measured and arranged by hand before
            // it is rendered.
            head.Measure(new Size(HeadSize, HeadSize));
            head.Arrange(new Rect(0, 0, HeadSize, HeadSize));

            Files.CheckOrCreateDir(Files.FILE_IMG_DIR_PATH);
            // The name is stamped to the second, so two saves within the same second share one
            // path.
            string path = Files.FILE_IMG_DIR_PATH + "\\head_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
            if (!Files.CreatePNG(head, path))
            {
                MessageUtils.ShowToast("头像保存失败", true);
                return;
            }
            // An owner of any other type gets no path, but the window still closes.
            if (Owner is UserInfoWindow userInfoWindow)
            {
                userInfoWindow.HeadImageCreated(path);
            }
            else if (Owner is UserSetWindow userSetWindow)
            {
                userSetWindow.HeadImageCreated(path);
            }
            Close();
        }

        /// <summary>
        /// Dragging the window is skipped while the crop box holds the mouse.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !ClipBox.IsMouseCaptured)
            {
                DragMove();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
