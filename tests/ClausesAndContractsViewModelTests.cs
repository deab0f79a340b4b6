using System.Linq;
using System.Xml.Linq;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Helper;
using Xunit;

namespace Telbeno.Lmo.Dialogs.Tests
{
    public class ClausesAndContractsViewModelTests
    {
        [Fact]
        public void SavedChoicesReachThePrecedentSearch()
        {
            UserFolder.Create();

            PrecedentSearchCriteria criteria = ClausesAndContractsViewModel.FillPrecedentSearchCriteria(new PrecedentSearchCriteria());

            Assert.Equal(new[] { "Banking" }, criteria.ClauseAreaOfLaw);
            Assert.Equal(new[] { "BankingLoan" }, criteria.ClausesAgreement);
            Assert.Equal(new[] { "NewYork" }, criteria.ClausesGoverningLaw);
        }
    }
}
