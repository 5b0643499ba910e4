/*
 * Runs the setup view model's version check and the download service against local test servers. A
 * shared server stands in for the update feed, and its address is put in WELLEVIA_UPDATES_URL by
 * the static constructor. Each test sets the reply it needs, drives the view model through Next,
 * and checks the error page, the request a proxy received, or the downloaded file.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using wellevia.Services;
using wellevia.ViewModels;
using Xunit;

namespace wellevia.Tests
{
    public class UpdateServerTests
    {
        // DownloadService reads WELLEVIA_UPDATES_URL once, so the setting is made before any test reaches it.
        private static readonly TestServer Updates = new TestServer("404 Not Found", new byte[0]);
        private static readonly string UpdatesUrl = Updates.Address + "/updates.xml";

        static UpdateServerTests()
        {
            Environment.SetEnvironmentVariable("WELLEVIA_UPDATES_URL", UpdatesUrl);
        }

        /// <summary>
        /// Polls for up to 15 seconds until IsBusy is false, so the check has ended before the test
        /// reads the page.
        /// </summary>
        private static void Next(SetupViewModel vm)
        {
            vm.ActionCommand.Execute("next");
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy, 15000), "the version check did not finish");
        }

        [Fact]
        public void FailedVersionCheckShowsTheErrorPageAndBackClearsIt()
        {
            SetupViewModel vm = new SetupViewModel();
            int errorTextChanges = 0;
            vm.PropertyChanged += (sender, e) => errorTextChanges += e.PropertyName == nameof(vm.ErrorText) ? 1 : 0;
            // Each case is a reply and a text the error must contain: a 404, then a 200 whose body
            // is not XML.
            foreach ((string status, string body, string failure) in new[] { ("404 Not Found", "", "404"), ("200 OK", "no updates here", "XML") })
            {
                Updates.Status = status;
                Updates.Body = Encoding.UTF8.GetBytes(body);
                Next(vm);
                Assert.Same(vm.Pages[4], vm.CurrentPage);
                Assert.Contains(failure, vm.ErrorText);

                vm.ActionCommand.Execute("back");
                Assert.Same(vm.Pages[0], vm.CurrentPage);
                Assert.Null(vm.ErrorText);
            }
            // The bound error page hears of each new error and of its clearing.
            Assert.Equal(4, errorTextChanges);
        }

        [Fact]
        public void VersionCheckGoesThroughTheProxyTypedOnTheProxyPage()
        {
            // The proxy answers 502, so the check fails and the error shows that status.
            using (TestServer proxy = new TestServer("502 Bad Gateway", new byte[0]))
            {
                SetupViewModel vm = new SetupViewModel();
                vm.ActionCommand.Execute("proxy");
                vm.ProxyServer = "127.0.0.1";
                vm.ProxyPort = proxy.Port.ToString();

                Next(vm);
                // A request sent through a proxy names the full URL, so this line shows that the
                // check went to the proxy.
                Assert.Equal($"GET {UpdatesUrl} HTTP/1.1", proxy.RequestLine);
                Assert.Same(vm.Pages[4], vm.CurrentPage);
                Assert.Contains("502", vm.ErrorText);
            }
        }

        [Fact]
        public void GetFileDownloadsBrunIntoANewFolderAndReportsAFailedDownload()
        {
            byte[] program = Encoding.ASCII.GetBytes("MZ stand-in program");
            // A fresh GUID folder means GetFile has to create the Wellevia folder itself.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Wellevia");
            using (TestServer files = new TestServer("200 OK", program))
            {
                DownloadService service = new DownloadService { Url = new Uri(files.Address + "/run/brun.exe") };

                service.GetFile(folder);
                Assert.Null(service.Error);
                Assert.Equal("GET /run/brun.exe HTTP/1.1", files.RequestLine);
                Assert.Equal(program, File.ReadAllBytes(Path.Combine(folder, "brun.exe")));

                // The same service asked again gets a 404 and must report it through HasError.
                files.Status = "404 Not Found";
                service.GetFile(folder);
                Assert.True(service.HasError);
            }
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }
    }
}
