/*
 * Plays a looping slideshow on a canvas with one full-size Border per image. Init rebuilds the
 * borders whenever Images, canvas visibility or canvas size changes. Start waits StayTime and then
 * slides the next border in from the right edge. The animation's Completed handler parks every
 * other border off-screen, advances index and calls Start again. The borders, index, timer and the
 * single shared animation are fields used by all of these steps, and Stop freezes the slide that
 * is moving.
 */
using Selvania.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// Slideshow.xaml 的交互逻辑
    /// </summary>
    public sealed partial class Slideshow : UserControl
    {
        /// <summary>
        /// Each new Images value rebuilds the slides at once, but only by replacing the list;
        /// changes made inside the same list raise no callback here.
        /// </summary>
        public static readonly DependencyProperty ImagesProperty = DependencyProperty.Register("Images", typeof(List<ImageSource>), typeof(Slideshow), new PropertyMetadata(OnImagesChanged));
        private static void OnImagesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Slideshow slideshow = d as Slideshow;
            slideshow.Init();
        }
        public List<ImageSource> Images
        {
            get { return (List<ImageSource>)GetValue(ImagesProperty); }
            set { SetValue(ImagesProperty, value); }
        }
        public static readonly DependencyProperty DefaultImageProperty =
            DependencyProperty.Register("DefaultImage", typeof(ImageSource), typeof(Slideshow));
        public ImageSource DefaultImage
        {
            get { return (ImageSource)GetValue(DefaultImageProperty); }
            set { SetValue(DefaultImageProperty, value); }
        }
        /// <summary>
        /// This is the pause between the end of one slide-in and the start of the next. It is read
        /// each time Start runs.
        /// </summary>
        public TimeSpan StayTime { get; set; } = TimeSpan.FromSeconds(3);
        /// <summary>
        /// These match Images one to one and in the same order. Init clears and refills them, and
        /// index points into them.
        /// </summary>
        List<Border> boxs = new List<Border>();
        /// <summary>
        /// This is the border that will slide in next, not the one currently shown. Init sets it to
        /// 1, so the first move brings in the second image.
        /// </summary>
        int index;
        DispatcherTimer timer;
        DoubleAnimation ani;
        public Slideshow()
        {
            this.InitializeComponent();
            // Hiding the canvas stops the cycle, and showing it again rebuilds from the first
            // image. A resize also rebuilds, so the borders always match the canvas width.
            canvas.IsVisibleChanged += (obj, e) => { if ((bool)e.NewValue) Init(); else Stop(); };
            canvas.SizeChanged += (obj, e) => { Init(); };

            // There is one animation object for all slides. It always ends at Left 0, and Start
            // sets its From value before each use.
            ani = new DoubleAnimation() {
                To = 0, 
                Duration = TimeSpan.FromSeconds(0.6),
                EasingFunction = new PowerEase() { EasingMode = EasingMode.EaseIn, Power = 3 }
            };
            // Runs when a slide reaches Left 0. It turns that slide into the resting background
            // and arms the timer for the next one.
            ani.Completed += (obj, e) =>
            {
                boxs[index].BeginAnimation(Canvas.LeftProperty, null);
                for (int i = 0; i < boxs.Count; i++)
                {
                    if (i != index)
                    {
                        // Moves each slide that is not showing back to the right edge, one canvas
                        // width out, so it is ready to slide in again.
                        boxs[i].SetCurrentValue(Canvas.LeftProperty, boxs[i].Width);
                        Panel.SetZIndex(boxs[i], 0);
                    }
                }
                boxs[index].SetCurrentValue(Canvas.LeftProperty, 0d);
                Panel.SetZIndex(boxs[index], 1);
                // Wraps around the list. With 3 images, the order of slides coming in is 1, 2, 0,
                // 1, and so on.
                index = (index + 1) % boxs.Count;
                Start();
            };
        }
        void Init()
        {
            Stop();
            // When the canvas is hidden or has no size, the old borders are left in place but
            // stopped. The IsVisibleChanged or SizeChanged handler runs Init again later.
            if (!canvas.IsVisible || canvas.ActualHeight <= 0 || canvas.ActualWidth <= 0) return;
           
            canvas.Children.Clear();
            boxs.Clear();
            var width = canvas.ActualWidth;
            if (Images == null || Images.Count == 0) return;
            for (int i = 0; i < Images.Count; i++)
            {
                var img = Images[i];
                var image = new Image()
                {
                    Source = img,
                    Stretch = Stretch.Fill,
                };
                var box = new Border()
                {
                    Width = width,
                    Height = canvas.ActualHeight,
                    Background = new SolidColorBrush(Colors.White),
                    Child = image
                };
                // The first image starts in view and every other image waits just past the right
                // edge. For example, with a width of 400, their Left values are 0, 400, 400.
                box.SetCurrentValue(Canvas.LeftProperty, i == 0 ? 0d : width);
                canvas.Children.Add(box);
                boxs.Add(box);
            }
            index = 1;
            // A single image has nothing to slide over it, so no timer is started.
            if (boxs.Count == 1) return;
            Start();
        }

        public void Start()
        {
            Stop();
            timer = TimerHelper.SetTimeOut(() =>
            {
                // A z-index of 2 keeps the incoming slide above the resting slide, which has 1,
                // and above the parked slides, which have 0.
                Panel.SetZIndex(boxs[index], 2);
                // From is read from the slide's current Left. A slide frozen part-way by Stop
                // therefore resumes from where it stopped instead of jumping.
                ani.From = Canvas.GetLeft(boxs[index]);
                ani.InvalidateProperty(DoubleAnimation.FromProperty);
                boxs[index].BeginAnimation(Canvas.LeftProperty, ani);
            }, StayTime);
        }
        public void Stop()
        {
            timer?.Stop();
            // The guard covers an empty or rebuilt list in which index is out of range, for
            // example when boxs is empty and index still holds 1.
            if (index < boxs.Count)
            {
                // Writes the current animated position as a local value before the animation is
                // removed, so the slide stays where it was instead of snapping back.
                boxs[index].SetCurrentValue(Canvas.LeftProperty, Canvas.GetLeft(boxs[index]));
                boxs[index].BeginAnimation(Canvas.LeftProperty, null);
            }
        }
    }
}
