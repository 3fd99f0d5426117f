/*
 * Starts the web server in-process on localhost port 80 over a new temp data folder holding one
 * store folder, S1, shared by WebUploadTests as a class fixture; Dispose closes the listener and
 * deletes the folder with its contents.
 */
using System;
using System.IO;
using System.Net;

namespace DraneTix.Tests
{
    /// <summary>
    /// The web server stand-in on the address the program builds (http://localhost), with a store S1.
    /// </summary>
    public class WebServerFixture : IDisposable
    {
        public const string Prefix = "http://localhost:80/";

        public string DataFolder { get; private set; }

        /// <summary>
        /// Settable so a test can close the listener and put a restarted one back.
        /// </summary>
        public HttpListener Listener { get; set; }

        public WebServerFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "zrweb" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "S1"));
            Listener = WebServer.Program.Start(Prefix, DataFolder);
        }

        public string StoreFile(string name)
        {
            return Path.Combine(DataFolder, "S1", name);
        }

        public void Dispose()
        {
            Listener.Close();
            Directory.Delete(DataFolder, true);
        }
    }
}
