/*
 * Finds the app's version and asks a web endpoint whether a newer one exists. GetVersion reads the
 * Version attribute of the first App element in the manifest and caches it in the shared state
 * store. CheckForNewVersion calls it on a BackgroundWorker, then DoWebRequest fetches the endpoint
 * asynchronously, parses the body as a version and runs the caller's action only when that version
 * is higher. A one-shot timer aborts a request that takes too long, and failures are logged or
 * swallowed rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace NorthernLights
{
    public class VersionManagement
    {
        private const string VariableAppVersion = "NorthernLights_AppVersion";
        private static ILogger logger = new DebugLogger();
        private const string ApplicationManifestFilename = "WMAppManifest.xml";

        public static Version GetVersion()
        {
            // A cached value skips the manifest read; a null result is stored too, so the next
            // call reads the manifest again.
            Version appVersion = StateVariables.Get<Version>(VariableAppVersion);

            if (appVersion == null)
            {
                appVersion = GetVersionFromManifestFile();
                StateVariables.Set(VariableAppVersion, appVersion);
            }

            return appVersion;
        }

        public static void CheckForNewVersion(string uri, Action action)
        {
            // Missing arguments are only logged; the check still goes ahead.
            if (String.IsNullOrEmpty(uri))
                logger.Write("parameter 'uri' is not set.");

            if (action == null)
                logger.Write("parameter 'action' is not set.");

            // The manifest read and the request start run off the calling thread, so this method
            // returns at once.
            BackgroundWorker bg = new BackgroundWorker();

            bg.DoWork += (sender, e) =>
            {
                Version appVersion = GetVersion();

                if (appVersion != null)
                {
                    DoWebRequest(uri, appVersion, action);
                }
                else
                {
                    logger.Write("CheckVersion: Unable to determine application version number.");
                }
            };
            bg.RunWorkerAsync();
        }

        private static Version GetVersionFromManifestFile()
        {
            try
            {
                XDocument xdoc = XDocument.Load(ApplicationManifestFilename);
                // First throws if there is no App element, and reading Value throws if the
                // attribute is missing; both reach the catch and give null.
                string version = xdoc.Descendants("App").First().Attribute("Version").Value;

                if (!String.IsNullOrEmpty(version))
                {
                    Version appVersion;

                    if (Version.TryParse(version, out appVersion))
                    {
                        return appVersion;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Ex:" + ex.Message);
            }

            return null;
        }

        private static void DoWebRequest(string uri, Version appVersion, Action action)
        {
            string id = "appversionrequest";
            Timer t = null;
            int timeout = 60;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);

                request.Accept = "*/*";
                request.AllowAutoRedirect = true;
                request.Headers["Cache-Control"] = @"no-cache";
                request.Headers["Pragma"] = @"no-cache";

                // Fires once after timeout * 1000 = 60000 ms, since the period is 0; the state
                // passed in is id, which the callback compares against.
                t = new Timer((state) =>
                {
                    if (String.Compare(state.ToString(), id, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        logger.Write("Timeout reached for connection [{0}], aborting download.", id);
                        request.Abort();
                        t.Dispose();
                    }
                }, id, timeout * 1000, 0);

                request.BeginGetResponse(r =>
                {
                    try
                    {
                        // Disposing the timer here keeps it from aborting a request that has
                        // already answered.
                        if (t != null) 
                            t.Dispose();

                        var req = (HttpWebRequest)r.AsyncState;
                        // Errors from ending the request or from reading the body land in the
                        // outer catch, which logs the uri.
                        var response = (HttpWebResponse)req.EndGetResponse(r);

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
                            {
                                string responseString = responseReader.ReadToEnd();

                                try
                                {
                                    // A body that is not a valid version string throws here and is
                                    // silently ignored.
                                    var v = new Version(responseString);

                                    // For example, a current 1.0 against a served 1.2 runs the
                                    // action; an equal or lower served version does nothing.
                                    if (appVersion < v)
                                    {
                                        // With no action, a newer version is neither logged nor
                                        // acted on.
                                        if (action != null)
                                        {
                                            logger.Write("NOTE: New version available of application. v{0} vs. v{1}.", appVersion, v);

                                            try
                                            {
                                                // Runs inside the response callback; exceptions from
                                                // it are logged and not rethrown.
                                                action.Invoke();
                                            }
                                            catch (Exception ex)
                                            {
                                                logger.Write("Failed to run action! {0}.", ex.Message);
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            logger.Write("Error occured accessing endpoint: {0} [{1}].", response.StatusCode, uri);
                        }
                    }
                    catch { logger.Write("Error occured accessing endpoint: [{0}].", uri); }

                }, request);
            }
            catch
            {
            }
        }
    }
}
