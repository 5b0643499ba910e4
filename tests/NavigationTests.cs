/*
 * Checks page moves in the setup view model: the "proxy" action opens the second page and shows
 * back and next in place of the proxy link, and "back" returns to the first page.
 */
using wellevia.ViewModels;
using Xunit;

namespace wellevia.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void ProxyLinkOpensTheProxyPageAndBackReturnsToWelcome()
        {
            SetupViewModel vm = new SetupViewModel();
            Assert.Same(vm.Pages[0], vm.CurrentPage);
            Assert.True(vm.IsProxyVisible);
            Assert.False(vm.IsBackVisible);

            vm.ActionCommand.Execute("proxy");
            Assert.Same(vm.Pages[1], vm.CurrentPage);
            Assert.True(vm.IsBackVisible);
            Assert.True(vm.IsNextVisible);
            Assert.False(vm.IsProxyVisible);

            vm.ActionCommand.Execute("back");
            Assert.Same(vm.Pages[0], vm.CurrentPage);
        }
    }
}
