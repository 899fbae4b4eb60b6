namespace VdcModuleCollaboration
{
    /// <summary>
    /// Value used for the option paramater in the function GetScreenShot
    /// Select return screenshot based on the given option.
    /// </summary>
    public static class GetScreenShotOption
    {
        /// <summary>
        /// These values are passed as the option parameter of GetScreenShot. 0 selects all
        /// screenshots, so an unset int asks for everything.
        /// </summary>
        public const int All = 0;
        public const int Main = 1;
        public const int Comment = 2;
    }
}
