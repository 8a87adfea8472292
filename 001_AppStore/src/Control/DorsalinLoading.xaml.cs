/*
 * Loading indicator with two animated GIF images, LoadingIcon and LoadingDot, driven through
 * XamlAnimatedGif. Play and Pause act on both images together, mainly by setting their repeat
 * behavior. When the control loads, its Loaded handler shows the dot only for colour setting 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using XamlAnimatedGif;

namespace AppStore.Control
{
    public partial class DorsalinLoading : UserControl
    {
        /// <summary>
        /// The layout is built only when THESET is 2. Under any other value the named elements are
        /// never created, so the Briveria controls are the ones meant for that case.
        /// </summary>
        public DorsalinLoading()
        {
            if (PubDef.THESET == 2)
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// The repeat behavior is set before each animator is looked up. If an image has no
        /// animator yet, only the attached property changes and no Play call is made.
        /// </summary>
        public void Play()
        {
            AnimationBehavior.SetRepeatBehavior(LoadingIcon, RepeatBehavior.Forever);
            AnimationBehavior.SetRepeatBehavior(LoadingDot, RepeatBehavior.Forever);

            var animator = AnimationBehavior.GetAnimator(LoadingIcon);
            if (animator != null)
            {
                AnimationBehavior.SetRepeatBehavior(LoadingIcon, RepeatBehavior.Forever);
                animator.Play();
            }

            var dotAnimator = AnimationBehavior.GetAnimator(LoadingDot);
            if (dotAnimator != null)
            {
                AnimationBehavior.SetRepeatBehavior(LoadingDot, RepeatBehavior.Forever);
                dotAnimator.Play();
            }
        }

        /// <summary>
        /// Both images get a zero-length repeat span whether or not an animator exists. The
        /// animator's own pause is never called, so its IsPaused state is unchanged by this method.
        /// </summary>
        public void Pause()
        {
            AnimationBehavior.SetRepeatBehavior(LoadingIcon, new RepeatBehavior(TimeSpan.Zero));
            AnimationBehavior.SetRepeatBehavior(LoadingDot, new RepeatBehavior(TimeSpan.Zero));

            var animator = AnimationBehavior.GetAnimator(LoadingIcon);
            if(animator != null && !animator.IsPaused)
            {
                AnimationBehavior.SetRepeatBehavior(LoadingIcon, new RepeatBehavior(TimeSpan.Zero));
            }
            var dotAnimator = AnimationBehavior.GetAnimator(LoadingDot);
            if (dotAnimator != null && !dotAnimator.IsPaused)
            {
                AnimationBehavior.SetRepeatBehavior(LoadingDot, new RepeatBehavior(TimeSpan.Zero));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This is decided once, when the control loads. A later change to CORLOR_SET does not
            // show or hide the dot.
            LoadingDot.Visibility = PubDef.CORLOR_SET == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

    }
}
