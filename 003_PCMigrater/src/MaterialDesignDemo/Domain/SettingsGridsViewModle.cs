/*
 * Presents the system-setting categories as a checklist and keeps three things in step with it:
 * the boolean flags on MigrateSettingInfo, the shared byte total in MainWindow.displayInfo, and
 * the all-selected state. CreateData builds one item per flag, seeded from that flag, and the
 * constructor then listens for each item's IsSelected change. Every toggle, whether made by the
 * user or by SelectAll, goes through UpdateMigrateinfo, which moves migrateBytes by a fixed
 * 104857600 only when the flag really changes, then refreshes MigrateSize. Item names are the keys
 * that join CreateData to that switch, so the two must be edited together.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using MaterialDesignDemo.Domain;
using PCMigrater;

namespace MaterialDesignDemo.Domain
{
    class SettingsGridsViewModle : ViewModelBase
    {
        /// <summary>
        /// Its flags are read to seed the items and written on each toggle. The constructor's
        /// handler writes AllSelected and SelectSpecificItem through the info parameter it
        /// captured, which is the value stored here.
        /// </summary>
        private MigrateSettingInfo SettingsInfo;

        public ObservableCollection<SelectDirectoryViewModel> Items { get; }
        #region 文件大小
        /// <summary>
        /// Reads and writes go straight to the shared MainWindow.displayInfo, so every page sees
        /// one value. The setter raises the change notification itself.
        /// </summary>
        public string MigrateSize
        {
            get
            {
                return PCMigrater.MainWindow.displayInfo.MigrateSize;
            }
            set
            {
                PCMigrater.MainWindow.displayInfo.MigrateSize = value;
                OnPropertyChanged("MigrateSize");
            }
        }
        #endregion

        #region 传输时间
        /// <summary>
        /// Also backed by displayInfo. UpdateMigrateinfo assigns it its own current value only to
        /// raise the notification.
        /// </summary>
        public string MigrateTime
        {
            get
            {
                return PCMigrater.MainWindow.displayInfo.MigrateTime;
            }
            set
            {
                PCMigrater.MainWindow.displayInfo.MigrateTime = value;
                OnPropertyChanged("MigrateTime");
            }
        }
        #endregion

        public SettingsGridsViewModle(MigrateSettingInfo info,PCMigrater.Page_out_sysconfig page)
        {

            SettingsInfo = info;

            Items = CreateData(SettingsInfo);
            // Each handler captures its own model, so UpdateMigrateinfo gets the name of the item
            // that changed.
            foreach (SelectDirectoryViewModel model in Items)
                model.PropertyChanged += (sender, args) =>
                {
                    // AllSelected becomes true only when every item is checked; for example, 6 of
                    // 7 checked gives false. Each single toggle sets SelectSpecificItem to true.
                    // The IsAllItems1Selected setter resets it to false after SelectAll, because
                    // its own line runs after all the per-item handlers.
                    if (args.PropertyName == nameof(SelectDirectoryViewModel.IsSelected))
                    {
                        info.AllSelected = Items.All(item => item.IsSelected);
                        OnPropertyChanged(nameof(IsAllItems1Selected));
                        UpdateMigrateinfo(model.Name, model.IsSelected);
                        info.SelectSpecificItem = true;
                    }
                };
        }

        /// <summary>
        /// Each flag is compared with the new state before the total moves, so a repeated
        /// notification with the same state leaves migrateBytes alone. Example: migrateBytes 0,
        /// item checked gives 104857600, unchecked gives 0, unchecked again stays 0.
        /// </summary>
        private void UpdateMigrateinfo(string name, bool isSelected)
        {
            switch (name)
            {
                case "系统主题":
                    if (!SettingsInfo.ThemesSettings && isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes += 104857600;
                    if (SettingsInfo.ThemesSettings && !isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes -= 104857600;
                    SettingsInfo.ThemesSettings = isSelected;
                    break;

                case "时区与语言":
                    if (!SettingsInfo.DateLanguageSettings && isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes += 104857600;
                    if (SettingsInfo.DateLanguageSettings && !isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes -= 104857600;
                    SettingsInfo.DateLanguageSettings = isSelected;
                    break;

                case "网络配置":
                    if (!SettingsInfo.NetWorkSettings && isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes += 104857600;
                    if (SettingsInfo.NetWorkSettings && !isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes -= 104857600;
                    SettingsInfo.NetWorkSettings = isSelected;
                    break;

                case "开始菜单配置":
                    if (!SettingsInfo.StartMenuSettings && isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes += 104857600;
                    if (SettingsInfo.StartMenuSettings && !isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes -= 104857600;
                    SettingsInfo.StartMenuSettings = isSelected;
                    break;

                case "收藏夹配置":
                    if (!SettingsInfo.FavoriteSettings && isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes += 104857600;
                    if (SettingsInfo.FavoriteSettings && !isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes -= 104857600;
                    SettingsInfo.FavoriteSettings = isSelected;
                    break;

                case "Quick Launch配置":
                    if (!SettingsInfo.QuickLaunchSettings && isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes += 104857600;
                    if (SettingsInfo.QuickLaunchSettings && !isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes -= 104857600;
                    SettingsInfo.QuickLaunchSettings = isSelected;
                    break;

                case "文件夹选项配置":
                    if (!SettingsInfo.DirectorySettings && isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes += 104857600;
                    if (SettingsInfo.DirectorySettings && !isSelected) PCMigrater.MainWindow.displayInfo.migrateBytes -= 104857600;
                    SettingsInfo.DirectorySettings = isSelected;
                    break;

                // A name not listed here changes no flag and no total, but the size text below is
                // still refreshed.
                default:
                    break;
            }

            // Bytes2String turns the running total into display text. Assigning it through the
            // properties raises the notifications the bound view needs.
            MigrateSize = PCMigrater.MigrateDisplayInfo.Bytes2String(PCMigrater.MainWindow.displayInfo.migrateBytes);
            MigrateTime = PCMigrater.MainWindow.displayInfo.MigrateTime;

        }

        /// <summary>
        /// Returns the stored AllSelected flag instead of counting items; the item handler keeps
        /// that flag current.
        /// </summary>
        public bool? IsAllItems1Selected
        {
            get
            {
                return SettingsInfo.AllSelected;
            }
            set
            {
                // A null assignment is ignored. True or false is first pushed to every item, each
                // one running its own handler, and then AllSelected and SelectSpecificItem are set
                // last so they have the final word.
                if (value.HasValue)
                {
                    SelectAll(value.Value, Items);
                    SettingsInfo.AllSelected = value.Value;
                    OnPropertyChanged(nameof(IsAllItems1Selected));
                    SettingsInfo.SelectSpecificItem = false;
                }
            }
        }

        private static void SelectAll(bool select, IEnumerable<SelectDirectoryViewModel> models)
        {
            foreach (SelectDirectoryViewModel model in models)
                model.IsSelected = select;
        }

        /// <summary>
        /// The order here is the display order. Each item starts from its flag so the list shows
        /// the current settings. Handlers are attached only after this returns, so these initial
        /// values do not touch migrateBytes.
        /// </summary>
        private static ObservableCollection<SelectDirectoryViewModel> CreateData(MigrateSettingInfo SettingsInfo)
        {
            var models = new ObservableCollection<SelectDirectoryViewModel>
            {
                new SelectDirectoryViewModel
                {
                    Name = "系统主题",
                    Description = "系统的界面风格，包括窗口色彩、控件布局、桌面壁纸、屏保、鼠标指针、图标样式",
                    IsSelected = SettingsInfo.ThemesSettings
                },

                new SelectDirectoryViewModel
                {
                    Name = "时区与语言",
                    Description = "时区与语言、输入法等",
                    IsSelected = SettingsInfo.DateLanguageSettings
                },

                new SelectDirectoryViewModel
                {
                    Name = "网络配置",
                    Description = "包括网卡配置、拨号连接、VPN配置等",
                    IsSelected = SettingsInfo.NetWorkSettings
                },

                new SelectDirectoryViewModel
                {
                    Name = "开始菜单配置",
                    Description = "包括开始菜单的应用程序快捷方式、布局等",
                    IsSelected = SettingsInfo.StartMenuSettings
                },

                new SelectDirectoryViewModel
                {
                    Name = "收藏夹配置",
                    Description = "系统收藏夹内容",
                    IsSelected = SettingsInfo.FavoriteSettings
                },

                new SelectDirectoryViewModel
                {
                    Name = "Quick Launch配置",
                    Description = "任务栏Quick Launch菜单以及其中的应用程序配置",
                    IsSelected = SettingsInfo.QuickLaunchSettings
                },

                
                new SelectDirectoryViewModel
                {
                    Name = "文件夹选项配置",
                    Description = "包括文件夹内容的排序与查看方式，是否显示隐藏内容等",
                    IsSelected = SettingsInfo.DirectorySettings
                },
               
            };

            return models;
        }
    }
}
