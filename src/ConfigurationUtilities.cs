/*
 * Reads IIS site settings by loading the Microsoft.Web.Administration assembly from the system
 * folder and reaching its ServerManager through reflection, so the code needs no compile-time
 * reference to it. PathToMWA computes and caches the assembly path that GetServerManager and
 * LoadConfigurationAssembly use. GetLogDirectory and GetSiteIdentifier each open their own
 * ServerManager, search its Sites for a case-insensitive name match and dispose it afterwards.
 * GetSiteLogPaths combines those two results into one log folder path per site, or into paths for
 * every site when given null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Reflection;

using System.Runtime.Remoting;
using Microsoft.Win32;

namespace SNIChecker
{
    /// <summary>
    /// Configuration utility class. This wraps the ServerManager code
    /// to get information from server configuration.
    /// </summary>
    internal static class ConfigurationUtilities
    {
        #region Configuration paths
        /// <summary>
        /// Cached assembly path, null until PathToMWA is first read.
        /// </summary>
        private static string _pathToMWA;

        public static string PathToMWA
        {
            get
            {
                if (_pathToMWA == null)
                {
                    // For a system folder of C:\Windows\System32 this gives
                    // C:\Windows\System32\InetSrv\Microsoft.Web.Administration.dll.
                    _pathToMWA = Environment.GetFolderPath(Environment.SpecialFolder.System) +
                        @"\InetSrv\Microsoft.Web.Administration.dll";
                }
                return _pathToMWA;
            }
        }
        #endregion

        /// <summary>
        /// Checks for the file first so that a machine without IIS gets an ApplicationException
        /// with a readable message rather than a load failure.
        /// </summary>
        public static Assembly LoadConfigurationAssembly()
        {

            // First, check if the file exists
            if (!File.Exists(PathToMWA))
            {
                throw new ApplicationException(
                    "Cannot load IIS configuration handler assembly. Please check is IIS is installed.");
            }
            return Assembly.LoadFrom(PathToMWA);

        }

        public static bool IsIISInstalled()
        {
            // Only the presence of the key matters; OpenSubKey returns null when the key is
            // absent, and a using block accepts null.
            using (RegistryKey iisKey = Registry.LocalMachine.OpenSubKey(Constants.INETSTPREGKEY))
            {
                return iisKey != null;
            }
        }

        /// <summary>
        /// Creates the ServerManager from the assembly file at PathToMWA and returns it as a plain
        /// object, so callers reach its Sites and site properties by reflection.
        /// </summary>
        public static object GetServerManager()
        {
            //Lazy binding - late binding to the obejct to avoid launch of warning dialog
            //due to class loader behavior on pre-Vista boxes
            ObjectHandle handle =
                Activator.CreateInstanceFrom(PathToMWA,
                                             "Microsoft.Web.Administration.ServerManager");

            return handle.Unwrap();

        }

        public static string GetLogDirectory(string siteName)
        {
            try
            {
                object serverManager = GetServerManager();
                // Disposes the ServerManager when it implements IDisposable, including on the
                // early return from inside the loop; if the cast gives null, the using block
                // simply skips disposal.
                using (serverManager as IDisposable)
                {
                    Type serverManagerType = serverManager.GetType();

                    PropertyInfo sitesProperty = serverManagerType.GetProperty("Sites");

                    IEnumerable siteObjectCollection = sitesProperty.GetValue(serverManager, null) as IEnumerable;

                    foreach (object siteObject in siteObjectCollection)
                    {
                        Type siteObjectType = siteObject.GetType();
                        // A null or empty name never matches, so every site is passed over and the
                        // method returns null.
                        if (!String.IsNullOrEmpty(siteName))
                        {
                            PropertyInfo nameProperty = siteObjectType.GetProperty("Name");
                            string sSite = nameProperty.GetValue(siteObject, null) as string;
                            // Ordinal ignore-case comparison, so "Default Web Site" matches
                            // "default web site".
                            if (siteName.Equals(sSite, StringComparison.OrdinalIgnoreCase))
                            {
                                Object logObject = siteObjectType.GetProperty("LogFile").GetValue(siteObject, null);

                                // The directory comes back as stored and may hold environment
                                // variables; GetSiteLogPaths expands them.
                                return logObject.GetType().GetProperty("Directory").GetValue(logObject, null) as string;
                            }
                        }
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                throw;
            } //catch
        }

        /// <summary>
        /// Uses the same site lookup as GetLogDirectory but returns the site's Id as text, e.g. Id
        /// 3 gives "3"; null when no site matches.
        /// </summary>
        public static String GetSiteIdentifier(string siteName)
        {
            try
            {
                object serverManager = GetServerManager();
                using (serverManager as IDisposable)
                {
                    Type serverManagerType = serverManager.GetType();

                    PropertyInfo sitesProperty = serverManagerType.GetProperty("Sites");

                    IEnumerable siteObjectCollection = sitesProperty.GetValue(serverManager, null) as IEnumerable;

                    foreach (object siteObject in siteObjectCollection)
                    {
                        Type siteObjectType = siteObject.GetType();
                        if (!String.IsNullOrEmpty(siteName))
                        {
                            PropertyInfo nameProperty = siteObjectType.GetProperty("Name");
                            string sSite = nameProperty.GetValue(siteObject, null) as string;
                            if (siteName.Equals(sSite, StringComparison.OrdinalIgnoreCase))
                            {
                                return siteObjectType.GetProperty("Id").GetValue(siteObject, null).ToString();
                            }
                        }
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                throw;
            } //catch
        }
        public static List<String> GetSiteLogPaths(string siteName)
        {
            try
            {
                List<string> logPaths = new List<string>();

                // A null site name stands for every site: the log path of each one is listed.
                if (siteName == null)
                {
                    object serverManager = GetServerManager();
                    using (serverManager as IDisposable)
                    {
                        foreach (object siteObject in serverManager.GetType().GetProperty("Sites").GetValue(serverManager, null) as IEnumerable)
                        {
                            // Each recursive call opens further ServerManager instances through
                            // GetLogDirectory and GetSiteIdentifier while this one stays open.
                            logPaths.AddRange(GetSiteLogPaths(siteObject.GetType().GetProperty("Name").GetValue(siteObject, null) as string));
                        }
                    }
                    return logPaths;
                }

                // Joins the site's log directory, with environment variables expanded, and W3SVC
                // plus the site Id; for a site with Id 3 the folder ends in \W3SVC3.
                // A name that matches no site, or an empty one, has no log directory and so no path.
                String logDirectory = GetLogDirectory(siteName);
                if (logDirectory == null)
                {
                    return logPaths;
                }
                // With SystemDrive set to C:, a directory of %SystemDrive%\inetpub\logs\LogFiles
                // and Id 3 gives C:\inetpub\logs\LogFiles\W3SVC3.
                String logPath = Environment.ExpandEnvironmentVariables(logDirectory)
                                    + String.Format("\\W3SVC{0}", GetSiteIdentifier(siteName));

                logPaths.Add(logPath);
                return logPaths;
            }
            catch (Exception)
            {
                throw;
            } //catch
        }
    }
}
