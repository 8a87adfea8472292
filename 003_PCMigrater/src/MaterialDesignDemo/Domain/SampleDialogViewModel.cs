/*
 * Holds one Name string and raises a change notification only when the assigned value differs.
 */
namespace MaterialDesignDemo.Domain
{
    public class SampleDialogViewModel : ViewModelBase
   {
        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
    }
}
