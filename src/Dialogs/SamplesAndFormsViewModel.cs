namespace Telbeno.Lmo.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Telbeno.Lmo.Helper;
    using Telbeno.Lmo.Logger;

    /// <summary>
    /// The choices of the samples and forms dialog: the samplesandforms part of the
    /// configuration, and the saved ones of the user preferences selected in it.
    /// </summary>
    public class SamplesAndFormsViewModel
    {
        /// <summary>
        /// The top level of the areas of law; each holds its sub-areas, whose ids are the path
        /// "A>B>C".
        /// </summary>
        public IEnumerable<XElement> AreaOfLaws { get; set; }
        public IEnumerable<XElement> TypesOfSamples { get; set; }
        public IEnumerable<XElement> GoverningLaws { get; set; }
        public XElement SelectedAreaOfLaw { get; set; }
        public XElement SelectedTypeOfSample { get; set; }
        public XElement SelectedGoverningLaw { get; set; }

        public SamplesAndFormsViewModel()
        {
            try
            {
                XElement samplesAndForms = Preferences.Current.ConfigDocument.Element("configuration").Element("samplesandforms");
                AreaOfLaws = samplesAndForms.Element("formsareasoflaw").Elements("formsareaoflaw");
                TypesOfSamples = samplesAndForms.Element("formsagreementtypes").Elements("formsagreementtype");
                GoverningLaws = samplesAndForms.Element("formsgoverninglaws").Elements("formsgoverninglaw");

                // The saved choices are copies without children, so they are matched to the
                // configuration by CompareXElement.
                XElement preferences = Preferences.Current.UserPreferencesElement.Element("samplesandforms");
                SelectedAreaOfLaw = samplesAndForms.Element("formsareasoflaw").Descendants("formsareaoflaw").FirstOrDefault(elem => elem.CompareXElement(preferences.Element("formsareaoflaw")));
                SelectedTypeOfSample = TypesOfSamples.FirstOrDefault(elem => elem.CompareXElement(preferences.Element("formsagreementtype")));
                SelectedGoverningLaw = GoverningLaws.FirstOrDefault(elem => elem.CompareXElement(preferences.Element("formsgoverninglaw")));
            }
            catch (Exception e)
            {
                AddInTrace.WriteException(e);
            }
        }
    }
}
