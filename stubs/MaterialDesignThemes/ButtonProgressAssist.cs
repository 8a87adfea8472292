// Stand-in for MaterialDesignThemes.Wpf (not served): the IsIndeterminate attached property of a
// button that is busy; without the package's button template, the busy button shows the wait cursor.
using System.Windows;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public static class ButtonProgressAssist
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.RegisterAttached(
            "IsIndeterminate", typeof(bool), typeof(ButtonProgressAssist),
            new FrameworkPropertyMetadata(false, OnIsIndeterminateChanged));

        public static void SetIsIndeterminate(DependencyObject element, bool value)
        {
            element.SetValue(IsIndeterminateProperty, value);
        }

        private static void OnIsIndeterminateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
                element.Cursor = (bool)e.NewValue ? Cursors.Wait : null;
        }
    }
}
