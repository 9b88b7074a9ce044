/*
 * Loads two file lists on first use and caches each as a static instance: LocalConfig from
 * LocalConfig.xml beside the executable, and RemoteConfig from the address stored in the local
 * config, both through XmlSerializer. Reading RemoteConfig.Instance therefore loads LocalConfig
 * first. Assigning null to either Instance makes the next read load it again, and SaveConfig
 * writes the local instance back over the same file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Tiger.Update
{
    /// <summary>
    /// 本地配置：已安装的文件列表，保存在程序目录下的LocalConfig.xml
    /// </summary>
    public class LocalConfig
    {
        /// <summary>
        /// Resolved once against the application base directory, not the working directory.
        /// </summary>
        private static string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalConfig.xml");
        private static LocalConfig instance;
        public static LocalConfig Instance
        {
            get
            {
                // A failed load leaves instance null, so the next read tries again.
                if (instance == null)
                {
                    using (XmlReader reader = XmlReader.Create(configFile))
                    {
                        instance = (LocalConfig)new XmlSerializer(typeof(LocalConfig)).Deserialize(reader);
                    }
                }
                return instance;
            }
            set { instance = value; }
        }
        /// <summary>
        /// 服务器上文件列表的地址
        /// </summary>
        public string RemoteConfigUrl { get; set; }
        public List<FileItem> FileList { get; set; }

        /// <summary>
        /// 保存配置
        /// </summary>
        public void SaveConfig()
        {
            // FileMode.Create truncates an existing file, so no old content survives.
            using (FileStream fs = new FileStream(configFile, FileMode.Create))
            {
                new XmlSerializer(typeof(LocalConfig)).Serialize(fs, this);
            }
        }
    }

    /// <summary>
    /// 远程配置：服务器上的文件列表，从LocalConfig.Instance.RemoteConfigUrl读取
    /// </summary>
    public class RemoteConfig
    {
        private static RemoteConfig instance;
        public static RemoteConfig Instance
        {
            get
            {
                if (instance == null)
                {
                    using (XmlReader reader = XmlReader.Create(LocalConfig.Instance.RemoteConfigUrl))
                    {
                        instance = (RemoteConfig)new XmlSerializer(typeof(RemoteConfig)).Deserialize(reader);
                    }
                }
                return instance;
            }
            set { instance = value; }
        }
        public List<FileItem> FileList { get; set; }
    }
}
