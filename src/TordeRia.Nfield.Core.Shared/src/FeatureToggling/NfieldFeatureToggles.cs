/*
 * Catalogue of feature toggles. It holds name and category constants and one static property per
 * toggle, and each property returns a newly built FeatureToggle. FeatureTogglesProvider reads
 * every public property here by reflection, so adding a property adds a toggle. A property of any
 * other type would appear in that list as a null entry. No toggle in this class is marked as a
 * development feature.
 */
namespace TordeRia.Nfield.FeatureToggling
{
    public static class NfieldFeatureToggles
    {
        /// <summary>
        /// These are const fields, not properties, so the provider's property reflection skips
        /// them. They fill each toggle's Category.
        /// </summary>
        public const string Classic = "Classic";
        public const string Online = "Online";
        public const string Other = "Other";

        /// <summary>
        /// Each name constant equals the Name set by one property below. As compile-time constants
        /// they can be compared without building any toggle object.
        /// </summary>
        public const string ComposerIntegrationFeatureName = "ComposerIntegration";
        public const string EmailInvitationFeatureName = "FEATURE_EMAIL_INVITATION";
        public const string OnlineComposerFeatureName = "FEATURE_ONLINE_COMPOSER";
        public const string ReportingFeatureName = "FEATURE_REPORTING";
        public const string CustomReportsFeatureName = "FEATURE_CUSTOM_REPORTS";
        public const string ApiAccessFeatureName = "FEATURE_API_ACCESS";
        public const string QuestionnaireScriptingFeatureName = "FEATURE_QUESTIONNAIRE_SCRIPTING";

        /// <summary>
        /// Every read returns a fresh instance, so changes to a returned object never reach later
        /// reads. Only the provider's cached list keeps the same objects.
        /// </summary>
        public static FeatureToggle ComposerIntegrationFeature
        {
            get { return new FeatureToggle { Category = Classic, Name = ComposerIntegrationFeatureName, Description = "Enable Composer in the Classic Manager", IsDevFeature = false }; }
        }

        public static FeatureToggle EmailInvitationFeature
        {
            get { return new FeatureToggle { Category = Online, Name = EmailInvitationFeatureName, Description = "Enable Email invitation in the Online Manager", IsDevFeature = false }; }
        }

        public static FeatureToggle OnlineComposerFeature
        {
            get { return new FeatureToggle { Category = Online, Name = OnlineComposerFeatureName, Description = "Enable Composer in the Online Manager", IsDevFeature = false }; }
        }

        public static FeatureToggle ReportingFeature
        {
            get { return new FeatureToggle { Category = Online, Name = ReportingFeatureName, Description = "Enable reporting in the Online Manager and the Public API", IsDevFeature = false }; }
        }

        public static FeatureToggle CustomReportsFeature
        {
            get { return new FeatureToggle { Category = Online, Name = CustomReportsFeatureName, Description = "Enable custom reports in the Online Manager", IsDevFeature = false }; }
        }

        public static FeatureToggle ApiAccessFeature
        {
            // Category Other groups toggles that belong to neither manager category, such as API
            // access and questionnaire scripting.
            get { return new FeatureToggle { Category = Other, Name = ApiAccessFeatureName, Description = "Enable Public API Access", IsDevFeature = false }; }
        }

        public static FeatureToggle QuestionnaireScriptingFeature
        {
            get { return new FeatureToggle { Category = Other, Name = QuestionnaireScriptingFeatureName, Description = "Enable Questionnaire Scripting", IsDevFeature = false }; }
        }
    }
}
