using Telbeno.Lmo.Common;
using Telbeno.Lmo.Dialogs;
using Telbeno.Lmo.Diagnostics.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Telbeno.Lmo.Controls
{
    /// <summary>
    /// This class represents Custom Dialog Box which contains cause and contracts
    /// </summary>
    public partial class ClausesAndContracts
    {
        #region Private Members
        /// <summary>
        /// Dictionary for Instrumentation
        /// </summary>
        private Dictionary<InstrumentationCategory, string> m_CCInstrumentation = new Dictionary<InstrumentationCategory, string>();
        #endregion Private Members

        /// <summary>
        /// Constructor
        /// </summary>
        public ClausesAndContracts()
        {
            try
            {
                InitializeComponent();
                ClausesAndContractsViewModel viewModel = new ClausesAndContractsViewModel();
                this.DataContext = viewModel;
                // The saved choices are selected in the lists; choosing areas of law selects the
                // agreements again.
                SelectItems(this.lbAreaOfLaws, viewModel.SelectedAreaOfLaws);
                SelectItems(this.lbTypesOfAgreement, viewModel.SelectedAgreements);
                SelectItems(this.lbGoverningLaws, viewModel.SelectedGoverningLaws);
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// This method will get called when user click ok button. It checks the selections, stores them in the user preferences,
        /// logs the instrumentation data and sets the status of dialog box to ok.
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // All three lists must have a selection before anything is saved; on a miss the
                // user is warned and the dialog stays open with preferences untouched.
                if (this.lbAreaOfLaws.SelectedItem == null || this.lbTypesOfAgreement.SelectedItem == null || this.lbGoverningLaws.SelectedItem == null)
                {
                    System.Windows.Forms.MessageBox.Show(CommonFunctions.GetFromResource("ClausesAndContractsSelectionMsg"), CommonFunctions.GetFromResource("TelbenoNexisCaption"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                XElement selectedNode = Helper.Preferences.Current.UserPreferencesElement.Element("clausesandcontracts");
                if (selectedNode != null)
                {
                    if (selectedNode.Element("radio") != null)
                    {
                        // The stored value is the inverse of the checkbox: ticking "Do not show
                        // this dialog again" writes False. IsChecked.Value throws if the checkbox
                        // is ever in the indeterminate state.
                        selectedNode.Element("radio").Attribute("value").Value = (!chkShowForm.IsChecked.Value).ToString();
                    }

                    if (selectedNode.Element("casesareasoflaw") != null)
                    {
                        // Old selections are cleared before re-adding, so pressing OK repeatedly
                        // never duplicates entries.
                        selectedNode.Element("casesareasoflaw").Descendants().Remove();
                        foreach (XElement item in ((ClausesAndContractsViewModel)this.DataContext).SelectedAreaOfLaws)
                        {
                            XElement areaOfLaw = new XElement("casesareaoflaw", new XAttribute("id", item.Attribute("id").Value), new XAttribute("title", item.Attribute("title").Value));

                            XElement agreementTypes = new XElement("agreementtypes", new XAttribute("id", "agreementType"), new XAttribute("title", "Type of Agreement"));
                            areaOfLaw.Add(agreementTypes);

                            if (((ClausesAndContractsViewModel)this.DataContext).SelectedAgreements != null && ((ClausesAndContractsViewModel)this.DataContext).SelectedAgreements.Count > 0)
                            {
                                // An agreement belongs to an area of law when its grandparent
                                // carries the same id, so agreements are grouped under the area
                                // they came from; one whose grandparent has no id attribute throws
                                // here.
                                foreach (XElement elem in ((ClausesAndContractsViewModel)this.DataContext).SelectedAgreements.ToList().FindAll(elem => elem.Parent.Parent.Attribute("id").Value == item.Attribute("id").Value))
                                {
                                    // Adding an element that already has a parent makes LINQ to
                                    // XML attach a copy, so the view model's own elements are left
                                    // where they are.
                                    agreementTypes.Add(elem);
                                }
                            }

                            selectedNode.Element("casesareasoflaw").Add(areaOfLaw);
                        }
                    }

                    if (selectedNode.Element("casesgoverninglaws") != null)
                    {
                        selectedNode.Element("casesgoverninglaws").Descendants().Remove();
                        foreach (XElement item in ((ClausesAndContractsViewModel)this.DataContext).SelectedGoverningLaws)
                        {
                            // Governing laws are written flat, with no grouping, in selection
                            // order.
                            selectedNode.Element("casesgoverninglaws").Add(item);
                        }
                    }
                }

                // The show-form indicator is logged only when the checkbox is ticked; an unticked
                // box adds no entry.
                if (this.chkShowForm.IsChecked.Value)
                {
                    this.m_CCInstrumentation[InstrumentationCategory.CaseShowFormIndicator] = this.chkShowForm.IsChecked.ToString();
                }

                //instrument log
                Collection<InstrumentationData> ccInstrumentationData = new Collection<InstrumentationData>();
                // Only the categories are sent; dictionary values are always empty or the checkbox
                // text and are not passed on, so each category is logged at most once per dialog.
                foreach (InstrumentationCategory category in this.m_CCInstrumentation.Keys)
                {
                    ccInstrumentationData.Add(Helper.InstrumentationHelper.PrepareInstrumentationData(Enum.GetName(typeof(InstrumentationFunctionality), InstrumentationFunctionality.InsertWithContracts), category.ToString(), Enum.GetName(typeof(OfficeAppType), OfficeAppType.Word)));
                }

                Instrumentation.Current.InstrumentLog(ccInstrumentationData);

                // Setting DialogResult closes the dialog; it is reached only if saving and logging
                // both succeed, otherwise the exception is logged and the dialog stays open.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// This method will get called when user click cancel button. its just set the status of dialog box to cancel.  
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// This method will get called when user selects another AOL, we are recording the area of law category for instrumentation.
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void LbAreaOfLawsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Only the key matters, since the value is never logged; repeated changes in one
                // session still count once.
                this.m_CCInstrumentation[InstrumentationCategory.CaseAreaOfLaw] = String.Empty;
                KeepSelection(((ClausesAndContractsViewModel)this.DataContext).SelectedAreaOfLaws, e);
                SelectItems(this.lbTypesOfAgreement, ((ClausesAndContractsViewModel)this.DataContext).SelectedAgreements);
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// This method will get called when user selects another Agreement, we are recording the agreement type category for instrumentation.
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void LbTypesOfAgreementSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                this.m_CCInstrumentation[InstrumentationCategory.CaseAgreementTypes] = String.Empty;
                KeepSelection(((ClausesAndContractsViewModel)this.DataContext).SelectedAgreements, e);
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }


        /// <summary>
        /// This method will get called when user selects another Governing Law, we are recording the governing law category for instrumentation.
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void LbGoverningLawsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                this.m_CCInstrumentation[InstrumentationCategory.CaseGoverningLaw] = String.Empty;
                KeepSelection(((ClausesAndContractsViewModel)this.DataContext).SelectedGoverningLaws, e);
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// Selects the given items in a list.
        /// </summary>
        private static void SelectItems(ListBox listBox, IEnumerable<XElement> items)
        {
            foreach (XElement item in items.ToList())
            {
                if (!listBox.SelectedItems.Contains(item))
                {
                    listBox.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Keeps a view model's selection in step with the selection change of its list.
        /// </summary>
        private static void KeepSelection(Collection<XElement> selection, SelectionChangedEventArgs e)
        {
            foreach (XElement item in e.RemovedItems)
            {
                selection.Remove(item);
            }

            foreach (XElement item in e.AddedItems)
            {
                if (!selection.Contains(item))
                {
                    selection.Add(item);
                }
            }
        }

        /// <summary>
        /// This method will get called when the window is loaded. It clears the instrumentation data.
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing on load means selection events raised while the lists are first
                // populated are not counted as user changes.
                this.m_CCInstrumentation.Clear();
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }
    }
}
