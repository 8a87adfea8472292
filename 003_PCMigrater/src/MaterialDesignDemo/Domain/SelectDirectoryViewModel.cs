/*
 * Holds one checklist entry: a name, a description and a checked state. The setters go through
 * ViewModelBase.SetProperty, and SettingsGridsViewModle listens for IsSelected changes on these
 * entries.
 */
using System.ComponentModel;

namespace MaterialDesignDemo.Domain
{
    public class SelectDirectoryViewModel : ViewModelBase
    {
        private bool _isSelected;
        private string _name;
        private string _description;

        public bool IsSelected
        {
            get => _isSelected;
            set => this.SetProperty(ref _isSelected, value, "IsSelected"); 
        }

        public string Name
        {
            get => _name;
            set => this.SetProperty(ref _name, value, "Name"); 
        }

        public string Description
        {
            get => _description;
            set => this.SetProperty(ref _description, value, "Description"); 
        }

    }
}
