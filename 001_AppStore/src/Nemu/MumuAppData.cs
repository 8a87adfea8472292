/*
 * Plain data holders for an app catalogue. MumuAppData carries a version, a path and a list of
 * AndroidAppData entries, and each entry describes one Android app by id, package, version, name
 * and logo path.
 */
using System;
using System.Collections.Generic;

namespace AppStore.Nemu
{
    public class MumuAppData
    {
        //适合安装的APP列表
        public List<AndroidAppData> list;
        //应用商店适配版本
        public string version;
        //下载地址
        public string path;

        /// <summary>
        /// Leaves list null, so it must be assigned before any entry is added.
        /// </summary>
        public MumuAppData()
        {
        }
    }

    public class AndroidAppData
    {
        //app唯一编号
        public int appId { get; set; }
        //android包名 案例：com.axsos.im
        public String packageName { get; set; }
        //android版本 案例：2.0.23
        public String versionNo { get; set; }
                //安卓的应用名字
        public String androidName { get; set; }
        //封面图片路径
        public String logoPath { get; set; }

        public AndroidAppData()
        {

        }
    }
}
