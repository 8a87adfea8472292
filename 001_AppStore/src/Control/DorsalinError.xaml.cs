/*
 * Shows the looping animated GIF LoadingCry only while the control is visible. The visibility
 * handler calls Play or Pause, and both act on the XamlAnimatedGif animator attached to that
 * image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using XamlAnimatedGif;

namespace AppStore.Control
{
    /// <summary>
    /// DorsalinError.xaml 的交互逻辑
    /// </summary>
    public partial class DorsalinError : UserControl
    {
        public DorsalinError()
        {
            // The XAML content, LoadingCry included, is built only when PubDef.THESET is 2; for
            // any other value the control stays empty.
            if (PubDef.THESET == 2)
            {
                InitializeComponent();
            }
        }
        public void Play()
        {
            Animator animator = AnimationBehavior.GetAnimator(LoadingCry);
            // Repeat is set to Forever on every Play, before resuming, so the GIF keeps looping
            // rather than stopping after one pass.
            AnimationBehavior.SetRepeatBehavior(LoadingCry, System.Windows.Media.Animation.RepeatBehavior.Forever);
            if(animator != null)
            {
                if (animator.IsPaused)
                {
                    animator.Play();
                }
            }
        }

        public void Pause()
        {
            Animator animator = AnimationBehavior.GetAnimator(LoadingCry);
            if (animator != null)
            {
                if (!animator.IsPaused)
                {
                    animator.Pause();
                    // Rewinding right after pausing makes the next Play start again from the first
                    // frame.
                    animator.Rewind();
                }
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Play();
            }
            else
            {
                Pause();
            }
        }
    }
}
