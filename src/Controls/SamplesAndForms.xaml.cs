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
    /// This class represents Custom Dialog Box which contains Samples and Forms
    /// </summary>
    public partial class SamplesAndForms
    {
        #region Private Members
        /// <summary>
        /// Number of '&gt;'-separated parts in the id currently being compared; it is reset for
        /// each tree item visited.
        /// </summary>
        private int m_noOfLevels;
        /// <summary>
        /// Depth of the path matched so far. It carries into the recursive calls; a branch that
        /// selects nothing gives its level back, and each load of the tree starts again at 0.
        /// </summary>
        private int m_currentLevel;
        /// <summary>
        /// Dictionary for Instrumentation
        /// </summary>
        private Dictionary<string, string> m_SFInstrumentation = new Dictionary<string, string>();
        #endregion Private Members

        /// <summary>
        /// Constructor
        /// </summary>
        public SamplesAndForms()
        {
            try
            {
                this.InitializeComponent();
                this.DataContext = new SamplesAndFormsViewModel();
                this.tvAreaOflaw.Loaded += new RoutedEventHandler(this.TvAreaOflawLoaded);
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// This method select the Selected AreaOfLaw level
        /// </summary>
        /// <param name="selectedElementId">selectedElementId</param>
        /// <param name="treeViewItems">treeViewItems</param>
        /// <param name="itemContainerGenerator">itemContainerGenerator</param>
        public void SelecteItem(string selectedElementId, ItemCollection treeViewItems, ItemContainerGenerator itemContainerGenerator)
        {
            try
            {
                foreach (XElement element in treeViewItems)
                {
                    // Ids are hierarchical paths joined by '>', one part per tree level; for
                    // example "A>B>C" has three levels, and C is the item to select at depth
                    // three.
                    string[] arrElementIdNodes = element.Attribute("id").Value.ToString().Split('>');

                    this.m_noOfLevels = arrElementIdNodes.Length;

                    TreeViewItem childTreeViewItem = null;
                    childTreeViewItem = itemContainerGenerator.ContainerFromItem(element) as TreeViewItem;
                    // Containers exist only for generated items, so the search stops at this level
                    // once it reaches an item with no container yet, such as under a collapsed
                    // node.
                    if (childTreeViewItem == null)
                    {
                        break;
                    }

                    if (this.m_currentLevel < this.m_noOfLevels)
                    {
                        // A substring test on the trimmed part, so one part can match inside a
                        // longer id; the exact comparison below decides the final selection.
                        if (selectedElementId.Contains(arrElementIdNodes[this.m_currentLevel].Trim()))
                        {
                            this.m_currentLevel++;
                            if (this.m_currentLevel == this.m_noOfLevels)
                            {
                                if (element.Attribute("id").Value == selectedElementId.ToString())
                                {
                                    childTreeViewItem.Focus();
                                    childTreeViewItem.IsSelected = true;
                                    // Stops at the first exact id match once the full depth is
                                    // reached.
                                    break;
                                }
                            }

                            if (childTreeViewItem.Items != null && childTreeViewItem.Items.Count > 0)
                            {
                                SelecteItem(selectedElementId, childTreeViewItem.Items, childTreeViewItem.ItemContainerGenerator);
                            }

                            // Stops scanning siblings once a deeper recursive call has selected
                            // this item.
                            if (childTreeViewItem.IsSelected)
                            {
                                break;
                            }

                            this.m_currentLevel--;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// This method will get called when TreeView gets loaded
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void TvAreaOflawLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Preselection runs on TreeView Loaded, when the top-level containers exist;
                // SelectedAreaOfLaw being null throws and is only logged.
                string selectedElementId = ((SamplesAndFormsViewModel)this.DataContext).SelectedAreaOfLaw.Attribute("id").Value;
                this.m_currentLevel = 0;
                this.SelecteItem(selectedElementId, this.tvAreaOflaw.Items, this.tvAreaOflaw.ItemContainerGenerator);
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
                // All three choices are required; on a miss nothing is saved and the dialog stays
                // open.
                if (this.tvAreaOflaw.SelectedItem == null || this.cbTypesOfSamples.SelectedItem == null || this.cbGoverningLaws.SelectedItem == null)
                {
                    System.Windows.Forms.MessageBox.Show(CommonFunctions.GetFromResource("SamplesAndFormsSelectionMsg"), CommonFunctions.GetFromResource("TelbenoNexisCaption"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }

                XElement selectedNode = Helper.Preferences.Current.UserPreferencesElement.Element("samplesandforms");
                if (selectedNode != null)
                {
                    if (selectedNode.Element("radio") != null)
                    {
                        selectedNode.Element("radio").Attribute("value").Value = (!this.chkShowForm.IsChecked.Value).ToString();
                    }

                    if (selectedNode.Element("formsareaoflaw") != null)
                    {
                        // The chosen tree node replaces the stored element. If it is not an
                        // XElement the old element is still removed and nothing is added, so the
                        // Element call below returns null and the exception is caught.
                        XElement areaOfLaw = this.tvAreaOflaw.SelectedItem as XElement;
                        selectedNode.Element("formsareaoflaw").Remove();
                        selectedNode.Add(areaOfLaw);
                        // Only the selected node itself is kept; its children copied from the tree
                        // are removed so just its own attributes are stored.
                        selectedNode.Element("formsareaoflaw").Descendants().Remove();
                    }

                    if (selectedNode.Element("formsagreementtype") != null)
                    {
                        XElement agreementType = this.cbTypesOfSamples.SelectedItem as XElement;
                        selectedNode.Element("formsagreementtype").Remove();
                        // Replacement relies on the added element having the same name as the
                        // removed one; the check above finds it again next time only if it does.
                        selectedNode.Add(agreementType);
                    }

                    if (selectedNode.Element("formsgoverninglaw") != null)
                    {
                        XElement governingLaw = this.cbGoverningLaws.SelectedItem as XElement;
                        selectedNode.Element("formsgoverninglaw").Remove();
                        selectedNode.Add(governingLaw);
                    }
                }

                // Logged only when ticked, like the other dialog; the saved radio value is the
                // inverse.
                if (this.chkShowForm.IsChecked.Value)
                {
                    this.m_SFInstrumentation[InstrumentationCategory.ShowFormIndicator.ToString()] = this.chkShowForm.IsChecked.ToString();
                }

                //instrument log
                Collection<InstrumentationData> sfInstrumentationData = new Collection<InstrumentationData>();
                foreach (string key in this.m_SFInstrumentation.Keys)
                {
                    sfInstrumentationData.Add(Helper.InstrumentationHelper.PrepareInstrumentationData(Enum.GetName(typeof(InstrumentationFunctionality), InstrumentationFunctionality.InsertWithContracts), key, Enum.GetName(typeof(OfficeAppType), OfficeAppType.Word)));
                }

                Instrumentation.Current.InstrumentLog(sfInstrumentationData);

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
        /// This method will get called when user selects another Typeofsamples, we are recording the agreement type category for instrumentation.
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void CbTypesOfSamplesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Needing both a removed and an added item skips the first selection made while
                // the list is being filled, so only user changes are logged.
                if (e.RemovedItems.Count > 0 && e.AddedItems.Count > 0)
                {
                    this.m_SFInstrumentation[InstrumentationCategory.FormAgreementType.ToString()] = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// This method will get called when user selects another GoverningLaws, we are recording the governing law category for instrumentation.
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void CbGoverningLawsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.RemovedItems.Count > 0 && e.AddedItems.Count > 0)
                {
                    this.m_SFInstrumentation[InstrumentationCategory.FormGoverningLaw.ToString()] = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }

        /// <summary>
        /// This method will get called when user selects another AreaOfLaw, we are recording the area of law category for instrumentation.
        /// </summary>
        /// <param name="sender">Window Object</param>
        /// <param name="e">EventArgs</param>
        private void TvAreaOflawSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // A change is counted only when moving from one node to another, so the first
                // selection made while loading is ignored.
                if (e.OldValue != null && e.NewValue != null)
                {
                    this.m_SFInstrumentation[InstrumentationCategory.FormAreaOfLaw.ToString()] = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.AddInTrace.WriteException(ex);
            }
        }
    }
}
