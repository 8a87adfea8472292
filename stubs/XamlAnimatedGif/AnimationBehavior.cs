// Stand-in for XamlAnimatedGif (not served): plays a GIF set with AnimationBehavior.SourceUri on an
// Image, frame by frame from WPF's GifBitmapDecoder on a DispatcherTimer, with the members the
// AppStore calls (GetAnimator, SetRepeatBehavior; Animator.Play/Pause/Rewind/IsPaused/IsComplete).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace XamlAnimatedGif
{
    public static class AnimationBehavior
    {
        public static readonly DependencyProperty SourceUriProperty = DependencyProperty.RegisterAttached(
            "SourceUri", typeof(Uri), typeof(AnimationBehavior), new PropertyMetadata(null, SourceUriChanged));

        public static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached(
            "RepeatBehavior", typeof(RepeatBehavior), typeof(AnimationBehavior), new PropertyMetadata(new RepeatBehavior(1)));

        private static readonly DependencyProperty AnimatorProperty = DependencyProperty.RegisterAttached(
            "Animator", typeof(Animator), typeof(AnimationBehavior), new PropertyMetadata(null));

        public static void SetSourceUri(DependencyObject obj, Uri value)
        {
            obj.SetValue(SourceUriProperty, value);
        }

        public static RepeatBehavior GetRepeatBehavior(DependencyObject obj)
        {
            return (RepeatBehavior)obj.GetValue(RepeatBehaviorProperty);
        }

        public static void SetRepeatBehavior(DependencyObject obj, RepeatBehavior value)
        {
            obj.SetValue(RepeatBehaviorProperty, value);
        }

        public static Animator GetAnimator(DependencyObject obj)
        {
            return (Animator)obj.GetValue(AnimatorProperty);
        }

        private static void SourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GetAnimator(d)?.Pause();
            d.ClearValue(AnimatorProperty);
            if (d is Image image && e.NewValue is Uri uri)
            {
                var decoder = new GifBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                var animator = new Animator(image, decoder.Frames);
                d.SetValue(AnimatorProperty, animator);
                animator.Play();
            }
        }
    }

    public class Animator
    {
        private readonly Image image;
        private readonly System.Collections.Generic.IList<BitmapFrame> frames;
        private readonly DispatcherTimer timer;
        private int frame;
        private int loops;

        internal Animator(Image image, System.Collections.Generic.IList<BitmapFrame> frames)
        {
            this.image = image;
            this.frames = frames;
            // In this stub every frame shows for a fixed 100 ms, whereas XamlAnimatedGif times
            // each frame by the delay stored in the GIF.
            timer = new DispatcherTimer(DispatcherPriority.Render, image.Dispatcher) { Interval = TimeSpan.FromMilliseconds(100) };
            timer.Tick += (s, e) => Next();
            IsPaused = true;
            if (frames.Count > 0)
            {
                image.Source = frames[0];
            }
        }

        public bool IsPaused { get; private set; }

        public bool IsComplete { get; private set; }

        public void Play()
        {
            if (IsComplete)
            {
                Rewind();
            }
            IsPaused = false;
            timer.Start();
        }

        public void Pause()
        {
            IsPaused = true;
            timer.Stop();
        }

        public void Rewind()
        {
            frame = 0;
            loops = 0;
            IsComplete = false;
            if (frames.Count > 0)
            {
                image.Source = frames[0];
            }
        }

        private void Next()
        {
            if (frames.Count < 2)
            {
                return;
            }
            frame++;
            if (frame >= frames.Count)
            {
                loops++;
                RepeatBehavior repeat = AnimationBehavior.GetRepeatBehavior(image);
                bool again = repeat == RepeatBehavior.Forever
                    || (repeat.HasCount && loops < repeat.Count);
                if (!again)
                {
                    frame = frames.Count - 1;
                    IsComplete = true;
                    Pause();
                    return;
                }
                frame = 0;
            }
            // Each decoded frame is shown as it stands, with nothing drawn over the frames before
            // it, unlike XamlAnimatedGif, which composes frames by their disposal method.
            image.Source = frames[frame];
        }
    }
}
