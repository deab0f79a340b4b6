/*
 * Tests ClausesAndContractsViewModel against the preference files that UserFolder.Create copies
 * into a fresh folder. FillPrecedentSearchCriteria turns the saved areas of law, agreements and
 * governing laws into id arrays on the criteria. Changing SelectedAreaOfLaws rebuilds Agreements
 * and SelectedAgreements. Each test calls UserFolder.Create first because the code under test
 * reads the folder that the shared TelbenoUserFolderPath setting names, which is also why the
 * assembly turns off test parallelization.
 */
using System.Linq;
using System.Xml.Linq;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Helper;
using Xunit;

namespace Telbeno.Lmo.Dialogs.Tests
{
    public class ClausesAndContractsViewModelTests
    {
        /// <summary>
        /// Returns each element's id attribute in sequence order, so the assertions check both
        /// membership and order; an element without an id throws.
        /// </summary>
        private static string[] Ids(System.Collections.Generic.IEnumerable<XElement> elements)
        {
            return elements.Select(element => element.Attribute("id").Value).ToArray();
        }

        [Fact]
        public void SavedChoicesReachThePrecedentSearch()
        {
            // The returned path ends with a separator, so "Preferences.xml" is appended directly
            // further down.
            string folder = UserFolder.Create();

            // The shipped preferences save one choice of each kind: Banking, BankingLoan and
            // NewYork.
            PrecedentSearchCriteria criteria = ClausesAndContractsViewModel.FillPrecedentSearchCriteria(new PrecedentSearchCriteria());

            Assert.Equal(new[] { "Banking" }, criteria.ClauseAreaOfLaw);
            Assert.Equal(new[] { "BankingLoan" }, criteria.ClausesAgreement);
            Assert.Equal(new[] { "NewYork" }, criteria.ClausesGoverningLaw);

            // The dialog's OK rewrites the saved choices in the preferences held in memory.
            XElement saved = Preferences.Current.UserPreferencesElement.Element("clausesandcontracts");
            // Descendants().Remove() clears only what is nested, so the container element stays in
            // place to take the new choice.
            saved.Element("casesareasoflaw").Descendants().Remove();
            // The agreement choice nests under its area of law's agreementtypes, while governing
            // laws are flat; the second fill returns EmploymentContract as ClausesAgreement.
            saved.Element("casesareasoflaw").Add(new XElement("casesareaoflaw", new XAttribute("id", "Employment"), new XAttribute("title", "Employment"),
                new XElement("agreementtypes", new XAttribute("id", "agreementType"), new XAttribute("title", "Type of Agreement"),
                    new XElement("agreementtype", new XAttribute("id", "EmploymentContract"), new XAttribute("title", "Employment Contract")))));
            saved.Element("casesgoverninglaws").Descendants().Remove();
            saved.Element("casesgoverninglaws").Add(new XElement("casesgoverninglaw", new XAttribute("id", "Delaware"), new XAttribute("title", "Delaware")));

            // A new criteria object ensures that the changed values can only come from the edited
            // preferences.
            criteria = ClausesAndContractsViewModel.FillPrecedentSearchCriteria(new PrecedentSearchCriteria());

            Assert.Equal(new[] { "Employment" }, criteria.ClauseAreaOfLaw);
            Assert.Equal(new[] { "EmploymentContract" }, criteria.ClausesAgreement);
            Assert.Equal(new[] { "Delaware" }, criteria.ClausesGoverningLaw);

            // The next start reads them from the file.
            XElement written = XDocument.Load(folder + "Preferences.xml").Root.Element("clausesandcontracts");
            // The test itself never saves, so the file is written by the code under test.
            Assert.Equal("Employment", written.Element("casesareasoflaw").Element("casesareaoflaw").Attribute("id").Value);
            Assert.Equal("Delaware", written.Element("casesgoverninglaws").Element("casesgoverninglaw").Attribute("id").Value);
        }

        [Fact]
        public void ChoosingAreasOfLawRefillsTheAgreements()
        {
            UserFolder.Create();
            ClausesAndContractsViewModel viewModel = new ClausesAndContractsViewModel();
            // The saved Banking area is selected at start, giving "All" followed by Banking's two
            // agreements.
            Assert.Equal(new[] { "All", "BankingGuarantee", "BankingLoan" }, Ids(viewModel.Agreements));

            // "All" first, the rest of both areas by title; the earlier choice is kept.
            viewModel.SelectedAreaOfLaws.Add(viewModel.AreaOfLaws.Single(area => area.Attribute("id").Value == "Employment"));
            // The ids are not in alphabetical order because sorting uses titles, not ids.
            Assert.Equal(new[] { "All", "EmploymentContract", "BankingGuarantee", "BankingLoan", "EmploymentSettlement" }, Ids(viewModel.Agreements));
            Assert.Equal(new[] { "BankingLoan" }, Ids(viewModel.SelectedAgreements));

            // The earlier choice is gone with its area, so the first agreement is chosen.
            viewModel.SelectedAreaOfLaws.RemoveAt(0);
            Assert.Equal(new[] { "All", "EmploymentContract", "EmploymentSettlement" }, Ids(viewModel.Agreements));
            // Same checks identity: the selection is the very element at Agreements[0], not an
            // equal copy.
            Assert.Same(viewModel.Agreements[0], viewModel.SelectedAgreements.Single());
        }

        [Fact]
        public void TheAllAreaOfLawKeepsItsOwnAgreementsInOrder()
        {
            UserFolder.Create();
            ClausesAndContractsViewModel viewModel = new ClausesAndContractsViewModel();

            // First() is the "All" area; Banking also stays selected, yet none of its agreements
            // appear.
            viewModel.SelectedAreaOfLaws.Add(viewModel.AreaOfLaws.First());

            Assert.Equal(new[] { "All", "AllLease", "AllLoan", "AllEmployment" }, Ids(viewModel.Agreements));
        }
    }
}
