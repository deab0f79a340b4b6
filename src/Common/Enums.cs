namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// The editions of the add-in.
    /// </summary>
    public enum TelbenoAdaptation
    {
        LMO08,
        LMO11,
        TelbenoLawyerEdition10004,
        Telbeno360LA,
        WordRake,
        EnterpriseSolutions
    }

    public enum OfficeAppType
    {
        Word,
        WINWORD
    }

    public enum InstrumentationFunctionality
    {
        HelpPage,
        InsertWithContracts,
        OFFICE_CONFIG_UPDATE_BACKGROUND,
        OFFICE_CONFIG_UPDATE_SEARCH,
        OFFICE_CONFIG_UPDATE_SUGGEST,
        OFFICE_CONFIG_UPDATE_FORMSPRECEDENTS,
        VCM
    }

    public enum InstrumentationCategory
    {
        CaseAreaOfLaw,
        CaseAgreementTypes,
        CaseGoverningLaw,
        CaseShowFormIndicator,
        FormAreaOfLaw,
        FormAgreementType,
        FormGoverningLaw,
        ShowFormIndicator,
        HelpFeedback,
        HelpLmoHelp,
        HelpLmoSupport,
        HelpNonTechSupport,
        HelpTechSupport
    }

    public enum ClientIdState
    {
        New,
        Valid
    }

    /// <summary>
    /// The status attribute of versionupdate in the version data XML. Every value above NoError
    /// means a newer version is available.
    /// </summary>
    public enum VersionStatus
    {
        NoError = 1,
        LmoIsNotUpToDate = 2
    }
}
