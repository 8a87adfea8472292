/*
 * Loading indicator that loops one animated GIF, LoadingIcon, through XamlAnimatedGif. Play
 * restarts the animation and sets it to repeat forever. Pause sets its repeat behavior to a
 * zero-length span rather than calling the animator's own pause.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using XamlAnimatedGif;

namespace AppStore.Control
{
    public partial class BriveriaLoading : UserControl
    {
        public BriveriaLoading()
        {
            // The layout is built for every THESET except 2, the opposite condition to
            // DorsalinLoading.
            if (PubDef.THESET != 2)
            {
                InitializeComponent();
            }
        }

        public void Play()
        {
            var animator = AnimationBehavior.GetAnimator(LoadingIcon);
            if (animator != null)
            {
                // A running animation is left alone, so repeated Play calls do not restart it. The
                // repeat is set to Forever just before Play so the GIF keeps looping.
                if (animator.IsPaused || animator.IsComplete)
                {
                    Console.WriteLine("animator.Play() animator.IsComplete====" + animator.IsComplete);
                    AnimationBehavior.SetRepeatBehavior(LoadingIcon, RepeatBehavior.Forever);
                    animator.Play();

                }
            }
        }

        public void Pause()
        {
            var animator = AnimationBehavior.GetAnimator(LoadingIcon);
            if (animator != null && !animator.IsPaused)
            {
                AnimationBehavior.SetRepeatBehavior(LoadingIcon, new RepeatBehavior(TimeSpan.Zero));
            }
        }
    }
}
