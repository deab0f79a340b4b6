/*
 * Shows each failed citation retrieval as a row of a two-column grid, with the dictionary key in
 * the left cell and its value in the right cell. The constructor builds all rows in code, and the
 * OK button only hides the window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Interaction logic for AppendCitedDocErrorReport.xaml
    /// </summary>
    public partial class AppendCitedDocErrorReport : Window
    {
        public AppendCitedDocErrorReport(Dictionary<string, string> retrievalFailedCitations)
        {
            InitializeComponent();
            // Grid row for the next entry, starting at 1, so the entries fill rows 1 onward and
            // move down one row each.
            int i = 1;
            int cellZero = 0;
            int cellOne = 1;
            int rowHeight = 40;

            // Entries appear in the dictionary's enumeration order, and an empty dictionary adds
            // no rows.
            foreach (KeyValuePair<string, string> item in retrievalFailedCitations)
            {
                //choosing the row height from the citation length
                if (item.Key.Length > 60)
                {
                    // A key longer than 60 characters, say 75, gets a 70-unit row so its wrapped
                    // text has room, while a 60-character key stays at 40.
                    rowHeight = 70;
                }
                else
                {
                    rowHeight = 40;
                }
                //Creating Row Definition
                this.gridCitationList.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(rowHeight) });
                //Creating Left side text box
                TextBlock leftText = new TextBlock { Text = item.Key + ":", VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, Padding = new Thickness(1), Margin = new Thickness(5, 2, 2, 5) };

                //Creating Left side Border
                Border leftSide = new Border();
                // Only the right and bottom edges are drawn, giving one line between the columns
                // and one under each row.
                leftSide.BorderThickness = new Thickness(0, 0, 0.5, 0.5);
                leftSide.BorderBrush = Brushes.Black;
                leftSide.Child = leftText;
                //Adding Left side text to the Grid
                Grid.SetRow(leftSide, i);
                Grid.SetColumn(leftSide, cellZero);
                this.gridCitationList.Children.Add(leftSide);

                //Creating Right side text box
                TextBlock rightText = new TextBlock { Text = item.Value, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, Padding = new Thickness(1), Margin = new Thickness(5, 2, 2, 5) };

                //Creating Right side Border
                Border rightSide = new Border();
                // Only a bottom edge is drawn, because the left cell already draws the line
                // between the columns.
                rightSide.BorderThickness = new Thickness(0, 0, 0, 0.5);
                rightSide.BorderBrush = Brushes.Black;
                rightSide.Child = rightText;
                //Adding Right side text to the Grid
                Grid.SetRow(rightSide, i);
                Grid.SetColumn(rightSide, cellOne);
                this.gridCitationList.Children.Add(rightSide);

                i = i + 1;
            }
        }
        
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Hiding rather than closing leaves the window able to be shown again.
            this.Hide();
        }
    }
}
