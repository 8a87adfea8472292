/*
 * Holds one application row's selection, name, description and icon path. Each setter raises a
 * change notification only when its value actually changes, and grid view models react to the
 * IsSelected notification.
 */
namespace MaterialDesignDemo.Domain
{
    public class SelectApplicationViewModel : ViewModelBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _description;

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        /// <summary>
        /// Stays null for applications that are not given a bundled icon.
        /// </summary>
        private string _icon;

        /// <summary>
        /// app图标
        /// </summary>
        public string Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }
    }
}
