/*
 * Drives the licence object returned by SetLicence through component solving, key activation,
 * release and forced server verification. The tests compare results with
 * RefusingLicenseServer.RefusalText to tell a server refusal apart from a local refusal.
 */
using System.Linq;
using System.Threading.Tasks;
using BelbeVan.GH;
using BelbeVan.LicenseServer;
using Xunit;
using static BelbeVan.Tests.Host;

namespace BelbeVan.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void ComponentWithoutLicenceReportsReasonAndSetsNothing()
        {
            var licence = SetLicence(false);
            // Without a valid licence, solving PickEvenOdd yields the licence reason as its only
            // error and leaves output 0 empty.
            var c = Solve(new PickEvenOdd(), new[] { "a", "b" }, false);
            Assert.Equal(new[] { licence.Reason }, Errors(c));
            Assert.Equal(0, c.Params.Output[0].VolatileData.DataCount);
            Assert.Equal("Bản quyền: chưa kích hoạt", licence.StatusText());
        }

        [Fact]
        public async Task ShortKeyIsRejectedBeforeAnyRequest()
        {
            // "ab12" gets the local format message rather than RefusalText, which shows the key
            // was refused before any server call.
            var (ok, message) = await SetLicence(false).ActivateAsync("ab12");
            Assert.False(ok);
            Assert.Equal("Mã bản quyền không hợp lệ.", message);
        }

        [Fact]
        public async Task ServerRefusesActivationAndRelease()
        {
            var licence = SetLicence(false);
            Assert.Equal((false, RefusingLicenseServer.RefusalText), await licence.ActivateAsync("RITOOL-123456"));
            Assert.Equal((false, RefusingLicenseServer.RefusalText), await licence.ReleaseAsync("RITOOL-123456"));
            // Neither refused call leaves the licence valid.
            Assert.False(licence.IsValid);
        }

        [Fact]
        public async Task ForcedRefreshWithoutKeyReturnsFalse()
        {
            Assert.False(await SetLicence(false).RefreshFromServerAsync(force: true));
        }

        [Fact]
        public async Task RefusedVerificationInvalidatesVerifiedLicence()
        {
            // Starting valid with a key, a refused forced refresh must clear validity and copy the
            // refusal text into Reason.
            var licence = SetLicence(true, "RITOOL-123456");
            Assert.True(licence.IsValid);
            Assert.False(await licence.RefreshFromServerAsync(force: true));
            Assert.False(licence.IsValid);
            Assert.Equal(RefusingLicenseServer.RefusalText, licence.Reason);
        }
    }
}
