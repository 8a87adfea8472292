/*
 * Lists user folders as selectable rows for migration and keeps both the selection flags in
 * MigrateDirInfo and the running byte total in the static MainWindow.displayInfo current.
 * CreateData yields seven fixed folders followed by each extra candidate directory, and the
 * constructor hooks every row so that ticking or unticking it calls UpdateMigrateinfo. That method
 * records the choice and measures the folder with the recursive GetDirectoryLength. It then adds
 * the result to or subtracts it from migrateBytes and reassigns MigrateSize and MigrateTime so
 * bound views refresh. The header checkbox pushes one value into all rows, which runs the same
 * per-row path for each row that changes.
 */
using PCMigrater;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.WindowsAPICodePack.Shell;

namespace MaterialDesignDemo.Domain
{
    public class DirecotryGridsViewModel : ViewModelBase
    {
        private MigrateDirInfo dirInfo;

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

        public DirecotryGridsViewModel(MigrateDirInfo dirInfo, Page_out_diretory page)
        {
            this.dirInfo = dirInfo;
            // Handlers are attached only after the rows exist with their initial IsSelected, so
            // building the grid does not change migrateBytes.
            Items = CreateData(dirInfo);

            foreach (var model in Items)
            {
                model.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "IsSelected")
                    {
                        //指定单个fileFolder项
                        dirInfo.SelectSpecificItem = true;
                        // True only while every row is ticked; one unticked row makes it false.
                        dirInfo.AllSelected = Items.All(item => item.IsSelected);
                        OnPropertyChanged("IsAllItems1Selected");
                        UpdateMigrateinfo(model.Name, model.IsSelected);
                    }
                };
            }
            
        }

        /// <summary>
        /// Sums file sizes beneath dirPath by walking down recursively, and a missing path counts
        /// as 0. For example, a folder holding files of 100 and 50 bytes plus a subfolder with a
        /// 30-byte file returns 180.
        /// </summary>
        public static long GetDirectoryLength(string dirPath)
        {
            if (!Directory.Exists(dirPath))
                return 0;

            long len = 0;
            DirectoryInfo di = new DirectoryInfo(dirPath);
            foreach (FileInfo fi in di.GetFiles())
            {
                len += fi.Length;
            }
            DirectoryInfo[] dis = di.GetDirectories();
            if (dis.Length > 0)
            {
                for (int i = 0; i < dis.Length; i++)
                {
                    // 忽略部分不引用常规磁盘资源的目录：不处理符号连接和联接节点
                    if ((dis[i].Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                        continue;

                    len += GetDirectoryLength(dis[i].FullName);
                }
            }
            return len;
        }

        /// <summary>
        /// 更新迁移信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isSelected"></param>
        private void UpdateMigrateinfo(string name, bool isSelected) 
        {
            // Each case records the flag in dirInfo, measures the folder at the moment of the
            // change and moves migrateBytes by that amount. For example, with migrateBytes at
            // 5,000 and My Music at 2,000 bytes, ticking gives 7,000 and unticking an unchanged
            // folder returns it to 5,000.
            long dirSize;
            switch (name)
            {
                case "My Documents":
                   dirInfo.MyDocuments = isSelected;
                    dirSize = GetDirectoryLength(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                    if (isSelected)
                    {
                        MainWindow.displayInfo.migrateBytes += dirSize;
                    }
                    else
                    {
                        MainWindow.displayInfo.migrateBytes -= dirSize;
                    }
                    // Converted to text by MigrateDisplayInfo.Bytes2String and assigned through
                    // the setter so the MigrateSize change notification reaches the bound view.
                    MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                    // Writes the shared value back to itself only to raise the MigrateTime change
                    // notification on this view model.
                    MigrateTime = MainWindow.displayInfo.MigrateTime;
                    break;
                case "My Video":
                   dirInfo.MyVideo = isSelected;
                    dirSize = GetDirectoryLength(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
                    if (isSelected)
                    {
                        MainWindow.displayInfo.migrateBytes += dirSize;
                    }
                    else
                    {
                        MainWindow.displayInfo.migrateBytes -= dirSize;
                    }
                    MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                    MigrateTime = MainWindow.displayInfo.MigrateTime;
                    break;
                case "My Music":
                   dirInfo.MyMusic = isSelected;
                    dirSize = GetDirectoryLength(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
                    if (isSelected)
                    {
                        MainWindow.displayInfo.migrateBytes += dirSize;
                    }
                    else
                    {
                        MainWindow.displayInfo.migrateBytes -= dirSize;
                    }
                    MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                    MigrateTime = MainWindow.displayInfo.MigrateTime;
                    break;
                case "My Pictures":
                   dirInfo.MyPictures = isSelected;
                    dirSize = GetDirectoryLength(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
                    if (isSelected)
                    {
                        MainWindow.displayInfo.migrateBytes += dirSize;
                    }
                    else
                    {
                        MainWindow.displayInfo.migrateBytes -= dirSize;
                    }
                    MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                    MigrateTime = MainWindow.displayInfo.MigrateTime;
                    break;
                case "Download":
                    dirInfo.Download = isSelected;
                    // Environment.SpecialFolder has no Downloads entry, so the known-folder path
                    // from the Windows API Code Pack is used instead.
                    dirSize = GetDirectoryLength(KnownFolders.Downloads.Path);
                    if (isSelected)
                    {
                        MainWindow.displayInfo.migrateBytes += dirSize;
                    }
                    else
                    {
                        MainWindow.displayInfo.migrateBytes -= dirSize;
                    }
                    MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                    MigrateTime = MainWindow.displayInfo.MigrateTime;
                    break;
                case "Desktop":
                   dirInfo.Desktop = isSelected;
                    dirSize = GetDirectoryLength(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                    if (isSelected)
                    {
                        MainWindow.displayInfo.migrateBytes += dirSize;
                    }
                    else
                    {
                        MainWindow.displayInfo.migrateBytes -= dirSize;
                    }
                    MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                    MigrateTime = MainWindow.displayInfo.MigrateTime;
                    break;
                case "App Data":
                   dirInfo.AppData = isSelected;
                    dirSize = GetDirectoryLength(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    if (isSelected)
                    {
                        MainWindow.displayInfo.migrateBytes += dirSize;
                    }
                    else
                    {
                        MainWindow.displayInfo.migrateBytes -= dirSize;
                    }
                    MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                    MigrateTime = MainWindow.displayInfo.MigrateTime;
                    break;
                // Any other name is an extra directory whose name is its full path. The Contains
                // checks keep ExtDirs free of duplicates, and the path is measured directly.
                default:
                    if (isSelected)
                    {
                        if (!this.dirInfo.ExtDirs.Contains(name))
                            this.dirInfo.ExtDirs.Add(name);
                        dirSize = GetDirectoryLength(name);
                        MainWindow.displayInfo.migrateBytes += dirSize;
                    }
                    else
                    {
                        if (this.dirInfo.ExtDirs.Contains(name))
                            this.dirInfo.ExtDirs.Remove(name);
                        dirSize = GetDirectoryLength(name);
                        MainWindow.displayInfo.migrateBytes -= dirSize;
                    }
                    MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                    MigrateTime = MainWindow.displayInfo.MigrateTime;
                    break;
            }
        }

        public bool? IsAllItems1Selected
        {
            get 
            {
                //界面UI和模型同步
                return dirInfo.AllSelected;
            }
            set
            {
                // Null is ignored, while true or false is pushed to every row. Each row that flips
                // runs UpdateMigrateinfo, so selecting all walks every newly ticked folder on
                // disk.
                if (value.HasValue)
                {
                    SelectAll(value.Value, Items);
                    dirInfo.AllSelected = value.Value;
                    OnPropertyChanged("IsAllItems1Selected");
                    // Set last, since the row handlers fired by SelectAll each set it to true.
                    dirInfo.SelectSpecificItem = false;

                } 
            }
        }

        private static void SelectAll(bool select, IEnumerable<SelectDirectoryViewModel> models)
        {
            foreach (var model in models)
            {
                model.IsSelected = select;
            }
        }

        private static ObservableCollection<SelectDirectoryViewModel> CreateData(MigrateDirInfo dirInfo)
        {
            // The seven fixed rows come first, in this order. Their names are the keys
            // UpdateMigrateinfo switches on, so renaming one here needs the same change there.
            var models = new ObservableCollection<SelectDirectoryViewModel>
            {
                new SelectDirectoryViewModel { Name = "My Documents", Description = "Documents", IsSelected = dirInfo.MyDocuments },
                new SelectDirectoryViewModel { Name = "My Video", Description = "Video", IsSelected = dirInfo.MyVideo },
                new SelectDirectoryViewModel { Name = "My Music", Description = "Music", IsSelected = dirInfo.MyMusic },
                new SelectDirectoryViewModel { Name = "My Pictures", Description = "Pictures", IsSelected = dirInfo.MyPictures },
                new SelectDirectoryViewModel { Name = "Download", Description = "Download", IsSelected = dirInfo.Download },
                new SelectDirectoryViewModel { Name = "Desktop", Description = "", IsSelected = dirInfo.Desktop },
                new SelectDirectoryViewModel { Name = "App Data", Description = "", IsSelected = dirInfo.AppData },
            };
            // Extra candidates follow, preselected only when already in ExtDirs; each candidate
            // string serves as both label and path.
            foreach (var item in dirInfo.ExtCandidateDirs)
            {
                SelectDirectoryViewModel model = new SelectDirectoryViewModel { Name = item, Description = "" };
                if (dirInfo.ExtDirs.Contains(item))
                    model.IsSelected = true;
                models.Add(model);
            }
           
            return models;
        }

        public ObservableCollection<SelectDirectoryViewModel> Items { get; }
    }
}
