/*
 * Presents the installed applications as selectable rows and keeps the shared MigrateAppInfo in
 * step with the user's choices. CreateData builds one row per application returned by
 * ApplicationsHelper, and it preselects the rows whose names are already in ApplicationList. The
 * constructor then hooks each row's IsSelected changes so that the row's name is added to or
 * removed from that list and AllSelected is recomputed. The header checkbox works the other way,
 * pushing one value into every row. MigrateSize and MigrateTime read and write the static
 * MainWindow.displayInfo, so every view model that uses it shares those values.
 */
using PCMigrater;
using PCMigrater.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;

namespace MaterialDesignDemo.Domain
{
    public class ApplicationGridsViewModel : ViewModelBase
    {
        private MigrateAppInfo info;

        public string MigrateSize
        {
            get { return MainWindow.displayInfo.MigrateSize; }
            set
            {
                MainWindow.displayInfo.MigrateSize = value;
                OnPropertyChanged("MigrateSize");
            }
        }

        public string MigrateTime
        {
            get { return MainWindow.displayInfo.MigrateTime; }
            set
            {
                MainWindow.displayInfo.MigrateTime = value;
                OnPropertyChanged("MigrateTime");
            }
        }

        public ApplicationGridsViewModel(MigrateAppInfo info)
        {
            this.info = info;
            // Rows get their initial IsSelected before any handler is attached below, so loading a
            // saved selection does not rewrite ApplicationList.
            Items = CreateData(info);

            foreach (var model in Items)
            {
                // The handler fires only on a real change, because SetProperty suppresses the
                // notification when the value is unchanged.
                model.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "IsSelected")
                    {
                        //指定单个app项
                        info.SelectSpecificItem = true;
                        // Recomputed and re-raised so the header checkbox follows a single row's
                        // change.
                        info.AllSelected = Items.All(item => item.IsSelected);
                        OnPropertyChanged("IsAllItems1Selected");
                        UpdateMigrateinfo(model.Name, model.IsSelected);
                    }
                };
            }
        }

        /// <summary>
        /// Wires the rows the same way as the single-argument constructor.
        /// </summary>
        public ApplicationGridsViewModel(MigrateAppInfo info, Page_out_application page)
        {
            this.info = info;
            Items = CreateData(info);

            foreach (var model in Items)
            {
                model.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "IsSelected")
                    {
                        //指定单个app项
                        info.SelectSpecificItem = true;
                        info.AllSelected = Items.All(item => item.IsSelected);
                        OnPropertyChanged("IsAllItems1Selected");
                        UpdateMigrateinfo(model.Name, model.IsSelected);
                    }
                };
            }
        }

        /// <summary>
        /// 更新迁移信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isSelected"></param>
        private void UpdateMigrateinfo(string name, bool isSelected)
        {
            // The Contains checks keep ApplicationList free of duplicates: selecting a name
            // already listed adds nothing, and deselecting a name that is not there removes
            // nothing.
            if (isSelected)
            {
                if (!this.info.ApplicationList.Contains(name))
                    this.info.ApplicationList.Add(name);
            }
            else
            {
                if (this.info.ApplicationList.Contains(name))
                    this.info.ApplicationList.Remove(name);
            }
        }

        public bool? IsAllItems1Selected
        {
            get { return this.info.AllSelected; }
            set
            {
                // A null value, such as a three-state checkbox's indeterminate state, is ignored
                // and leaves the rows untouched.
                if (value.HasValue)
                {
                    // Each row that actually flips raises its own handler, which updates
                    // ApplicationList, sets SelectSpecificItem to true and recomputes AllSelected
                    // along the way; the next lines overwrite those side effects.
                    SelectAll(value.Value, Items);
                    this.info.AllSelected = value.Value;
                    OnPropertyChanged("IsAllItems1Selected");
                    // This must come after SelectAll, because each row handler fired during
                    // SelectAll sets SelectSpecificItem back to true.
                    this.info.SelectSpecificItem = false;
                }
            }
        }

        private static void SelectAll(bool select, IEnumerable<SelectApplicationViewModel> models)
        {
            foreach (var model in models)
            {
                model.IsSelected = select;
            }
        }

        private static ObservableCollection<SelectApplicationViewModel> CreateData(MigrateAppInfo info)
        {
            var models = new ObservableCollection<SelectApplicationViewModel>();
            // One row is built per returned application, in the helper's order; an empty list
            // yields an empty grid.
            List<ApplicationsHelper.StoreApplicationInfo> applications = ApplicationsHelper.getAllApplications();

            foreach (var item in applications)
            {
                var model = new SelectApplicationViewModel { Name = item.name, Description = item.description, IsSelected = info.ApplicationList.Contains(item.name) };

                //图标UI的绑定
                switch (model.Name)
                {
                    case "Google Chrome":
                        model.Icon = "resources/icon/chrome.png";
                        break;
                    case "微信":
                        model.Icon = "resources/icon/wechat.png";
                        break;
                    case "腾讯QQ":
                        model.Icon = "resources/icon/qq.png";
                        break;
                }
                models.Add(model);
            }
            return models;
        }

        public ObservableCollection<SelectApplicationViewModel> Items { get; }

        public ICommand RunDialogCommand
        {
            // A new command object wrapping ExecuteRunDialog is returned on each read.
            get { return new AnotherCommandImplementation(ExecuteRunDialog); }
        }

        private void ClosingEventHandler(object sender, DialogClosingEventArgs eventArgs)
        {
            Console.WriteLine("You can intercept the closing event, and cancel here.");
        }

        private async void ExecuteRunDialog(object _)
        {
            Dialog_applications view = new Dialog_applications
            {
                DataContext = new Dialog_applications()
            };

            //show the dialog
            await DialogHost.Show(view, "RootDialog", ClosingEventHandler);
        }
    }
}
