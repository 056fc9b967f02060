namespace ContactTechnicalSupport.Model
{
    /// <summary>The pages of the contact window; END ends the program.</summary>
    public enum ContactPageID
    {
        NULL,
        CCLS_QUERY,
        SERVICE_CENTER_LOCATOR,
        STEP_1,
        STEP_2,
        STEP_3,
        CHAT,
        EXCEPTION,
        OUTSIDE_WORKING_HOURS,
        END
    }

    /// <summary>The number a page gives the customer feedback, telling where it was asked from.</summary>
    public enum CTSPageIndex
    {
        CCLSQuery = 1,
        Step1 = 2,
        Step2 = 3,
        Step3 = 4,
        ChatWindow = 5,
        ServiceCenterLocator = 6
    }
}
