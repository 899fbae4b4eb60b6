namespace VdcModuleCollaboration
{
    /// <summary>
    /// Contains root names of json return by module collaboration api
    /// </summary>
    public static class APIRoot
    {
        /// <summary>
        /// These names are used as keys into the JSON returned by the collaboration API. Renaming
        /// one breaks parsing of that response.
        /// </summary>
        public const string MainProject = "MainProjectList";
        public const string Project = "ProjectList";
        public const string Topic = "TopicList";
        public const string VersionList = "VersionList";
        public const string ScreenShots = "ScreenShots";
        public const string Comments = "Comments";
    }
}
