/*
 * Checks that a new SamplesAndFormsViewModel loads the areas Commercial then Employment and
 * preselects the saved area, sample type and governing law.
 */
using System.Linq;
using Xunit;

namespace Telbeno.Lmo.Dialogs.Tests
{
    public class SamplesAndFormsViewModelTests
    {
        [Fact]
        public void SavedChoicesAreSelected()
        {
            UserFolder.Create();

            SamplesAndFormsViewModel viewModel = new SamplesAndFormsViewModel();

            Assert.Equal(new[] { "Commercial", "Employment" }, viewModel.AreaOfLaws.Select(area => area.Attribute("id").Value));
            // Same proves that the selections are the very elements held in the lists.
            Assert.Same(viewModel.AreaOfLaws.First().Element("formsareaoflaw").Elements().Last(), viewModel.SelectedAreaOfLaw);
            Assert.Same(viewModel.TypesOfSamples.Last(), viewModel.SelectedTypeOfSample);
            Assert.Same(viewModel.GoverningLaws.ElementAt(1), viewModel.SelectedGoverningLaw);
        }
    }
}
