/*
 * Builds the selection state for a clauses-and-contracts search from the configuration XML and the
 * user's saved preferences, and turns that state into precedent search criteria. The constructor
 * reads the area-of-law and governing-law lists and preselects the entries that match the
 * preferences. It then builds the agreement list from the chosen areas of law and preselects the
 * preferred agreements. After construction, any change to the selected areas of law rebuilds the
 * agreement list and prunes the agreement selection. The static fill methods copy the id attribute
 * of each selected item into the criteria's three lists.
 */
namespace Telbeno.Lmo.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml.Linq;

    using Telbeno.Lmo.Common;
    using Telbeno.Lmo.Helper;
    using Telbeno.Lmo.Logger;
    #region Class
    public class ClausesAndContractsViewModel : INotifyPropertyChanged
    {
        #region Fields
        private Collection<XElement> m_selectedGoverningLaws;
        private Collection<XElement> m_selectedAgreements;
        /// <summary>
        /// Observable so that the constructor can attach a handler that rebuilds the agreements
        /// whenever areas of law are added, removed or reset.
        /// </summary>
        private ObservableCollection<XElement> m_selectedAreaOfLaws;
        /// <summary>
        /// Scratch container under which FillAgreements gathers the chosen areas of law; LINQ to
        /// XML adds a copy of an element that already has a parent, so this holds copies, not the
        /// configuration nodes themselves.
        /// </summary>
        private XElement selectedAreaOfLawRoot;
        private Collection<XElement> m_agreements;
        #endregion
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Event when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Properties
        /// <summary>
        /// Gets or Sets Configuration XML document
        /// </summary>
        public XElement ConfigElement { get; set; }
        /// <summary>
        /// Set by the constructor to a lazy LINQ to XML query, which is evaluated again against
        /// ConfigElement on each enumeration.
        /// </summary>
        public IEnumerable<XElement> GoverningLaws { get; set; }
        /// <summary>
        /// Get-only with no change event; the constructor and callers fill this list in place.
        /// </summary>
        public Collection<XElement> SelectedGoverningLaws
        {
            get
            {
                return m_selectedGoverningLaws;
            }
        }
        /// <summary>
        /// Agreements
        /// </summary> 
        [SuppressMessage ( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
        public Collection<XElement> Agreements
        {
            get
            {
                return m_agreements;
            }
            set
            {
                m_agreements = value;
                OnPropertyChanged("Agreements");
            }
        }
        /// <summary>
        /// Selected agreements
        /// </summary> 
        public Collection<XElement> SelectedAgreements
        {
            get
            {
                return m_selectedAgreements;
            }
            private set
            {
                m_selectedAgreements = value;
                OnPropertyChanged("SelectedAgreements");
            }
        }

        public IEnumerable<XElement> AreaOfLaws { get; set; }
        /// <summary>
        /// Exposes the observable field typed as Collection; adds and removes made through it still
        /// raise CollectionChanged and so rebuild Agreements.
        /// </summary>
        public Collection<XElement> SelectedAreaOfLaws
        {
            get
            {
                return m_selectedAreaOfLaws;
            }
        }

        #endregion

        #region
        /// <summary>
        /// Clauses and contracts view model constructor
        /// </summary>
        public ClausesAndContractsViewModel()
        {
            try
            {
                m_selectedGoverningLaws = new Collection<XElement>();
                m_selectedAgreements = new Collection<XElement>();
                m_selectedAreaOfLaws = new ObservableCollection<XElement>();

                ConfigElement = Preferences.Current.ConfigDocument.Element("configuration");
                // This appends a copy of the user preferences to the configuration element.
                // ConfigDocument reads Config.xml afresh for each view model, so the "preferences"
                // lookups below find this one copy, with the current choices.
                ConfigElement.Add(Preferences.Current.UserPreferencesElement);

                // If clausesandcontracts or one of its children is missing, Element returns null
                // and the next call throws; the catch below logs it and leaves the later lists
                // unset.
                AreaOfLaws = ConfigElement.Element("clausesandcontracts").Element("casesareasoflaw").Elements("casesareaoflaw");
                GoverningLaws = ConfigElement.Element("clausesandcontracts").Element("casesgoverninglaws").Elements("casesgoverninglaw");

                ObservableCollection<XElement> prefAreaOfLaw = new ObservableCollection<XElement>(ConfigElement.Element("preferences").Descendants("casesareaoflaw"));
                // Areas are added before the CollectionChanged handler is attached below, so these
                // adds do not each rebuild the agreements.
                foreach (XElement item in prefAreaOfLaw)
                {
                    XElement elm = AreaOfLaws.FirstOrDefault(elem => elem.CompareXElement(item));
                    if (elm != null)
                    {
                        SelectedAreaOfLaws.Add(elm);
                    }
                }
                selectedAreaOfLawRoot = new XElement("SelectedAreaOfLaw");
                // Passing false means an empty carried-over selection stays empty rather than
                // defaulting to the first agreement; SelectedAgreements is still empty here, and
                // the preferred agreements are matched against the new list next.
                FillAgreements(false);
                m_selectedAreaOfLaws.CollectionChanged += m_selectedAreaOfLaws_CollectionChanged;

                ObservableCollection<XElement> prefAgreemementTypes = new ObservableCollection<XElement>(ConfigElement.Element("preferences").Descendants("agreementtype"));
                foreach (XElement item in prefAgreemementTypes)
                {
                    // Matching uses CompareXElement rather than reference equality, because
                    // Agreements may hold the copies made under selectedAreaOfLawRoot; a match
                    // already selected is skipped.
                    XElement elm = Agreements.FirstOrDefault(elem => elem.CompareXElement(item));
                    if (elm != null && !SelectedAgreements.Contains(elm))
                    {
                        // Adds to the existing collection directly, so no PropertyChanged is
                        // raised for these preselections.
                        SelectedAgreements.Add(elm);
                    }
                }
                ObservableCollection<XElement> prefGoverningLaw = new ObservableCollection<XElement>(ConfigElement.Element("preferences").Descendants("casesgoverninglaw"));
                foreach (XElement item in prefGoverningLaw)
                {
                    // Unlike agreements, governing laws are not checked for duplicates, so a law
                    // matched twice is added twice.
                    XElement elm = GoverningLaws.FirstOrDefault(elem => elem.CompareXElement(item));
                    if (elm != null)
                    {
                        SelectedGoverningLaws.Add(elm);
                    }
                }
            }
            catch (Exception e)
            {
                AddInTrace.WriteException(e);
            }
        }

        /// <summary>
        /// Fill the Precedent search criteria based on the view model
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public static PrecedentSearchCriteria FillPrecedentSearchCriteria(ClausesAndContractsViewModel viewModel, PrecedentSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null)
                {
                    return null;
                }
                // A null view model is replaced by a fresh one, so the criteria come from the
                // saved preferences rather than from any open dialog.
                if (viewModel == null)
                {
                    viewModel = new ClausesAndContractsViewModel();
                }
                foreach (XElement areaOfLaw in viewModel.SelectedAreaOfLaws)
                {
                    // Ids are appended to whatever the criteria already hold; an element without
                    // an id attribute throws, and the catch returns null after the earlier ids
                    // were already added.
                    searchCriteria.ClauseAreaOfLaw.Add(areaOfLaw.Attribute("id").Value);
                }
                foreach (XElement argeementType in viewModel.SelectedAgreements)
                {
                    searchCriteria.ClausesAgreement.Add(argeementType.Attribute("id").Value);
                }
                foreach (XElement governingLaw in viewModel.SelectedGoverningLaws)
                {
                    searchCriteria.ClausesGoverningLaw.Add(governingLaw.Attribute("id").Value);
                }
                return searchCriteria;
            }
            catch (Exception e)
            {
                AddInTrace.WriteException(e);
                return null;
            }
        }

        /// <summary>
        /// FillPrecedents search criteria
        /// </summary>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public static PrecedentSearchCriteria FillPrecedentSearchCriteria(PrecedentSearchCriteria searchCriteria)
        {
            try
            {
                if (searchCriteria == null)
                {
                    return null;
                }
                // Forwards with no view model, so the criteria reflect only the saved preferences.
                return FillPrecedentSearchCriteria(null, searchCriteria);
            }
            catch (Exception e)
            {
                AddInTrace.WriteException(e);
                return null;
            }
        }
        /// <summary>
        /// Method is to fill Agreements based on Area of Laws
        /// </summary>
        /// <param name="isAreaOfLawsChanged">whether the Area of Laws selection has changed</param>
        private void FillAgreements(bool isAreaOfLawsChanged)
        {
            try
            {
                // With nothing selected, the first configured area of law stands in; First throws
                // on an empty list, which the catch logs, leaving Agreements as it was.
                if (SelectedAreaOfLaws.Count == 0)
                {
                    selectedAreaOfLawRoot.Add(AreaOfLaws.First());
                }
                else
                {

                    selectedAreaOfLawRoot.Add(SelectedAreaOfLaws);
                }
                // A selected area whose id is All takes priority: its own agreement types are used
                // as they stand, in document order, with no sorting.
                XElement selectedAreaOfLaw = SelectedAreaOfLaws.ToList().Find(elem => elem.Attribute("id").Value == "All");
                Collection<XElement> agreements = new Collection<XElement>();

                if (selectedAreaOfLaw != null)
                {
                    foreach (XElement elem1 in selectedAreaOfLaw.Descendants("agreementtype"))
                    {
                        agreements.Add(elem1);
                    }
                }
                else
                {
                    // Agreements order should be maintaned based on order of selection, one agreement should be displayed for all.
                    // Step 1: First get the agreement for 'All'
                    XElement all = selectedAreaOfLawRoot.Descendants("agreementtype").ToList().First(elem => elem.Attribute("id").Value == "All");

                    // Step 2 : Fill rest of the agreements which replaces all.
                    foreach (XElement elem in selectedAreaOfLawRoot.Descendants("agreementtype").OrderBy(xelem => xelem.Attribute("title").Value))
                    {
                        if (elem.Attribute("id").Value != "All")
                        {
                            agreements.Add(elem);
                        }
                    }
                    // Step 3 : Add 'All' as first agreement as per the area of laws
                    agreements.Insert(0, all);

                }

                // Carries over the earlier agreement choices that still exist in the new list,
                // matched by CompareXElement and kept once each, in the old selection order.
                Collection<XElement> selectedAgreements = new Collection<XElement>();
                foreach (XElement item in SelectedAgreements)
                {
                    XElement elm = agreements.FirstOrDefault(elem => elem.CompareXElement(item));
                    if (elm != null && !selectedAgreements.Contains(elm))
                    {
                        selectedAgreements.Add(elm);
                    }
                }
                // An empty carry-over defaults to the first agreement only after the user changes
                // the areas of law; in the sorted branch that first agreement is All.
                if (selectedAgreements.Count == 0 && isAreaOfLawsChanged)
                {
                    selectedAgreements.Add(agreements.First());
                }
                // SelectedAgreements is set before Agreements, and each setter raises
                // PropertyChanged, so listeners see the selection event first.
                SelectedAgreements = selectedAgreements;
                Agreements = agreements;
            }
            catch (Exception e)
            {
                AddInTrace.WriteException(e);
            }
        }

        /// <summary>
        /// Event handler for selectedAreaOfLaws collection change
        /// </summary>
        /// <param name="sender">Object that raised this event</param>
        /// <param name="e">Event arguements containing the modified collection</param>
        private void m_selectedAreaOfLaws_CollectionChanged ( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
        {
            try
            {
                // Clears the copies gathered by the previous rebuild; without this the root would
                // keep areas no longer selected and their agreements would reappear. Every add,
                // remove or reset causes a full rebuild.
                selectedAreaOfLawRoot.RemoveAll();
                FillAgreements(true);
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
      
        /// <summary>
        /// Called when a property has been changed.
        /// PropertyChanged event attached with this method.
        /// </summary>
        /// <param name="propertyName">Name of the property which has been changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            try
            {
                // Subscribers run inside the try, so an exception thrown by a listener is logged
                // and not passed back to the property setter.
                if (PropertyChanged != null)
                {
                    PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                    PropertyChanged(this, e);
                }
            }
            catch (Exception ex)
            {
                AddInTrace.WriteException(ex);
            }
        }
        #endregion
    }
    #endregion
}
