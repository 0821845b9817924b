// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which only an IIS server has.
// It holds only what SNIChecker reads, and reads the sites from config\applicationHost.config beside
// this assembly, as IIS keeps that file in inetsrv\config. iis-standin.sh installs both.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public class ServerManager
    {
        public ServerManager()
        {
            XmlDocument config = new XmlDocument();
            // The folder SNIChecker loads this assembly from. Its Location can't serve: Mono reports a
            // path that starts with a backslash as one below the current folder.
            config.Load(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\InetSrv\config\applicationHost.config");

            XmlNode sites = config.SelectSingleNode("/configuration/system.applicationHost/sites");
            XmlElement defaults = sites.SelectSingleNode("siteDefaults/logFile") as XmlElement;
            Sites = new List<Site>();
            foreach (XmlElement site in sites.SelectNodes("site"))
            {
                // A site's own log directory, else the one of siteDefaults.
                XmlElement logFile = site.SelectSingleNode("logFile[@directory]") as XmlElement ?? defaults;
                Sites.Add(new Site(site.GetAttribute("name"), long.Parse(site.GetAttribute("id")),
                    new SiteLogFile(logFile == null ? null : logFile.GetAttribute("directory"))));
            }
        }

        public IList<Site> Sites { get; }
    }

    public class Site
    {
        public Site(string name, long id, SiteLogFile logFile)
        {
            Name = name;
            Id = id;
            LogFile = logFile;
        }

        public string Name { get; }
        public long Id { get; }
        public SiteLogFile LogFile { get; }
    }

    public class SiteLogFile
    {
        public SiteLogFile(string directory)
        {
            Directory = directory;
        }

        public string Directory { get; }
    }
}
