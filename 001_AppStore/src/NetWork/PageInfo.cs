/*
 * Holds one tab's name, logos and tip flag as read from JSON. It raises PropertyChanged when name,
 * logo, unLogo or showTip is set, so bound controls update.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>
    /// A left tab of the main window, from the server or the tabs cache; bound in MainWindow.xaml.
    /// </summary>
    [DataContract]
    public class PageInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Only these four properties go through Changed. The rest are plain auto-properties, so
        /// setting them after binding does not refresh the view.
        /// </summary>
        private string _name;
        private string _logo;
        private string _unLogo;
        private int _showTip;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember(Name = "name")]
        public string name { get { return _name; } set { _name = value; Changed(nameof(name)); } }
        [DataMember(Name = "logo")]
        public string logo { get { return _logo; } set { _logo = value; Changed(nameof(logo)); } }
        [DataMember(Name = "unLogo")]
        public string unLogo { get { return _unLogo; } set { _unLogo = value; Changed(nameof(unLogo)); } }
        [DataMember(Name = "showTip")]
        public int showTip { get { return _showTip; } set { _showTip = value; Changed(nameof(showTip)); } }
        [DataMember(Name = "content")]
        public string content { get; set; }
        [DataMember(Name = "appPageId")]
        public int appPageId { get; set; }
        [DataMember(Name = "armLogo")]
        public string armLogo { get; set; }
        [DataMember(Name = "unArmLogo")]
        public string unArmLogo { get; set; }
        [DataMember(Name = "dorsalinLogo")]
        public string dorsalinLogo { get; set; }
        [DataMember(Name = "unDorsalinLogo")]
        public string unDorsalinLogo { get; set; }
        [DataMember(Name = "dorsalinAnnaLogo")]
        public string dorsalinAnnaLogo { get; set; }
        [DataMember(Name = "unDorsalinAnnaLogo")]
        public string unDorsalinAnnaLogo { get; set; }
        [DataMember(Name = "rogLogo")]
        public string rogLogo { get; set; }
        [DataMember(Name = "unRogLogo")]
        public string unRogLogo { get; set; }

        /// <summary>
        /// With no subscriber, the ?. skips the call, so values set before binding, as during
        /// deserialization, are only stored.
        /// </summary>
        private void Changed(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
